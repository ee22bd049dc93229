/*
 * Transfer states numbered one to six; the default zero matches no member.
 */
namespace IxneLio.Utils
{
    enum TicketStatusTransferEnum
    {
        Available = 1,
        NotAvailable = 2,
        InTransfer = 3,
        Transferred = 4,
        Refused = 5,
        Pending = 6
    }
}
