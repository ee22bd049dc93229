/*
 * Shows a received ticket's details from a fixed anonymous object used as the binding context, and
 * pops back to the previous page through its handler.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketReceived : ContentPage

    {

        public TicketReceived()
        {
            InitializeComponent();
            // XAML bindings look these properties up by name, so binding paths must match them
            // exactly, including the lowercase ones.
            this.BindingContext = new
            {

                Event = "Museo del Risorgimento",
                Address = "The mall - Piazza Lina Bo Bardi, 1, Milano",
                DateAndTime = "Dal 06 Giugno 2017 al 31 Agosto 2017 Dalle ore 09:00 alle ore 19:00",
                Place = "Gradinata B",
                typeEvent = "Mostre",
                typeTicket ="Omaggio",
                price ="€ 0,00",
                dateReceive = "14 Luglio 2017 - 11:44",
            };

        }
		private void backPage(object sender, System.EventArgs e)
		{
			// Removes this page from the navigation stack; the returned task is not awaited.
			Navigation.PopAsync ();
		}
    }
}
