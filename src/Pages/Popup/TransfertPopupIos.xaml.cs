/*
 * Lets the user transfer a ticket to another person by phone number. The constructor stores the
 * ticket id and makes a tap on the image close the page. The contacts button fills the phone field
 * from a device contact picker. The transfer button cleans and checks the number, shows a loading
 * popup around the API call, then shows an alert chosen from the response.
 */
using IxneLio.Controls;
using IxneLio.Interfaces;
using IxneLio.Models;
using IxneLio.Resx;
using IxneLio.Utils;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransfertPopupIos : ContentPage
    {
        private int ticketId;

        public TransfertPopupIos(int ticketIDToTransfert)
        {
            InitializeComponent();
            // Kept for the transfer request sent by the transfer button.
            ticketId = ticketIDToTransfert;

            var imgTapGestureRecognizer = new TapGestureRecognizer();
            imgTapGestureRecognizer.Tapped += tapImage_Tapped;
            this.img.GestureRecognizers.Add(imgTapGestureRecognizer);
        }

        //"x" image back to previous page
        async void tapImage_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        //open phone book
        private async void contactsButton_Clicked(object sender, EventArgs e)
        {
            // Overwrites whatever the user typed with the picker's result.
            telephoneEntry.Value = await DependencyService.Get<IMobileContact>().ChooseContact();
        }

        //transfert ticket
        private async void transfertButton_Clicked(object sender, EventArgs e)
        {
            ApplicationUser appUser = AppDataUtils.GetCurrentApplicationUser();

            //setup phone number
            string phoneNumber = telephoneEntry.Value ?? "";
            // Replace removes every occurrence, not just a leading prefix, e.g. "+39 333 1234567"
            // becomes "3331234567".
            phoneNumber = phoneNumber.Replace(" ", "").Replace("+39", "");

            // Invalid input returns here, before any loading popup is pushed or request sent.
            if (!ValidationUtils.IsPhoneNumber(phoneNumber))
            {
                await DisplayAlert(AppResources.errore, AppResources.numero_non_valido, "OK");
                return;
            }

            LoadingPopup loading = new LoadingPopup();
            await Navigation.PushPopupAsync(loading);         

            TransferTicketResponse response = await ApiManager.TransferTicket(appUser.WalletUserToken, phoneNumber, ticketId, false);

            // The loading popup is removed before any result alert, so it never covers the alert.
            await Navigation.RemovePopupPageAsync(loading);

            // The checks run in order, so a response carrying an InnerException shows the offline
            // alert even if Unauthorized is also set.
            if (response.Success)
            {
                await DisplayAlert(AppResources.richiesta_inviata, AppResources.biglietto_attesa_destinatario, "OK");

                //close and be back in previous page (tickets)
                await Navigation.PopAsync();
            }
            else if (response.InnerException != null)
            {
                await DisplayAlert(AppResources.attenzione, AppResources.applicazione_offline, "OK");

            }
            else if (response.Unauthorized)
            {
                await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");
                // Replaces the whole navigation stack with the login page, discarding this page.
                Application.Current.MainPage = new NavigationPage(new Login());
            }
            else
            {
                await DisplayAlert(AppResources.attenzione, AppResources.errore_trasferimento, "OK");
            }

        }

    }
}
