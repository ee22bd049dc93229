/*
 * Shows a seat map page whose XAML bindings resolve against the ticket passed in; tapping back
 * pops it off the navigation stack.
 */
using System;
using IxneLio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TicketSeatMap : ContentPage
	{
		public TicketSeatMap (Ticket ticket)
		{


			this.InitializeComponent ();
			this.BindingContext = ticket;
		}

		void OnBackButtonTapped(object sender, System.EventArgs e)
		{

			this.Navigation.PopAsync();
		}
	}
}
