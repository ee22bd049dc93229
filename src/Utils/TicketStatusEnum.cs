/*
 * Ticket status codes with explicit, gapped values; other integers still cast without error.
 */
namespace IxneLio.Utils
{
    enum TicketStatusEnum
    {
        Valid = 2,
        Used = 4,
        UsedAlt = 6,
        Cancelled = 12
    }
}
