/*
 * Shows a ticket's venue on a map. The first time the page appears, it geocodes the ticket's
 * location address, centres a map on the first match and pins it with the event name. It then adds
 * the map to the page's container. The mapInit flag limits this to once per page instance, and
 * errors show an alert.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;

using IxneLio.Models;
using IxneLio.Resx;

namespace IxneLio.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class TicketMap : ContentPage
    {
        Ticket ticket;
        Geocoder geocoder;
        /// <summary>
        /// Set before the first await, so an appearance during or after geocoding never adds a
        /// second map.
        /// </summary>
        bool mapInit = false;

        public TicketMap (Ticket ticket)
        {
            InitializeComponent ();

            this.ticket = ticket;
            geocoder = new Geocoder();

            this.BindingContext = ticket;
        }


        protected async override void OnAppearing()
        {
            var address = ticket.LocationAddress;

            try 
            {
                if (mapInit) return;

                mapInit = true;

                await DisplayMap(address);
            }
            catch (Exception) 
            {
                // Any exception from geocoding or map building lands here; mapInit stays true, so
                // reappearing does not retry.
                await DisplayAlert("Errore", AppResources.errore_mappa, "OK");
            }
        }


        private async System.Threading.Tasks.Task DisplayMap(string address)
        {
            var approximateLocations = (await geocoder.GetPositionsForAddressAsync(address)).ToList();
            if (approximateLocations.Count == 0)
            {
                await DisplayAlert("Errore", AppResources.errore_mappa, "OK");
                return;
            }

            // Only the first geocoder match is used; any others are ignored.
            double latitude = approximateLocations[0].Latitude;
            double longitude = approximateLocations[0].Longitude;


            // The 0.5 km radius around the point gives a visible area about 1 km across.
            var map = new Map(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromKilometers(0.5))) { IsShowingUser = false };
            map.VerticalOptions = LayoutOptions.FillAndExpand;
            map.Pins.Add(new Pin { Type = PinType.Place, Position = new Position(latitude, longitude), Label = ticket.EventName, Address = ticket.LocationAddress });

            mapContainer.Children.Add(map);
        }


        void OnBackButtonTapped(object sender, EventArgs e) 
        {
            Navigation.PopAsync();    
        }
    }
}
