/*
 * Ticket listing filter; All is zero, so an unset value means All.
 */
namespace IxneLio.Utils
{
    enum TicketFilterEnum
    {
        All = 0,
        OnlyValid = 1,
        OnlyExpired = 2,

    }
}
