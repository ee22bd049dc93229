using Xamarin.Forms;

namespace IxneLio.Pages
{
    public partial class TicketList : ContentPage
    {
    }
}
