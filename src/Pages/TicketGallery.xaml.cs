/*
 * Shows the given ticket through XAML data binding and returns to the previous page when the back
 * control is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxneLio.Models;

namespace IxneLio.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TicketGallery : ContentPage
	{
        public TicketGallery(Ticket ticket)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the controls built from XAML bind to this ticket.
            this.BindingContext = ticket;
        }

        void OnBackButtonTapped(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }
    }
}
