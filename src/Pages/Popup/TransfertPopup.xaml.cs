/*
 * A popup that sends a ticket, identified by the id given at construction, to another user by
 * phone number. The number is typed or picked from contacts, then normalized and validated. It is
 * sent to the API while a loading popup shows, and the response picks the alert and the navigation
 * that follow.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using IxneLio.Models;
using IxneLio.Utils;
using IxneLio.Interfaces;
using IxneLio.Resx;
using Rg.Plugins.Popup.Extensions;

namespace IxneLio.Pages.Popup
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TransfertPopup : PopupPage
	{
		int ticketId;
		public TransfertPopup (int ticketIDToTransfert)
		{
			InitializeComponent ();
			ticketId = ticketIDToTransfert;
			var tapImage = new TapGestureRecognizer();
			tapImage.Tapped += tapImage_Tapped;
			img.GestureRecognizers.Add(tapImage);
		}

		async void tapImage_Tapped (object sender, EventArgs e)
		{
			await Navigation.PopPopupAsync (true);
		}

		async void contactsButton_Clicked (object sender, EventArgs e)
		{
			telephoneEntry.Value = await DependencyService.Get<IMobileContact> ().ChooseContact ();
		}
			
		async void transfertButton_Clicked (object sender, EventArgs e)
		{
			ApplicationUser applicationUser = AppDataUtils.GetCurrentApplicationUser ();
			string phoneNumber = telephoneEntry.Value ?? "";
			// Spaces and every "+39" are stripped before validation, so "+39 347 1234567" becomes
			// "3471234567".
			phoneNumber = phoneNumber.Replace (" ", "").Replace("+39", "");
			if (!ValidationUtils.IsPhoneNumber (phoneNumber)) {
				await DisplayAlert (AppResources.errore, AppResources.numero_non_valido, "OK");
				return;
			}
			LoadingPopup loading = new LoadingPopup ();
			await Navigation.PushPopupAsync (loading, true);

			TransferTicketResponse response = await ApiManager.TransferTicket (applicationUser.WalletUserToken, phoneNumber, ticketId, false);

			// The loading popup is removed before the response is inspected, so each outcome below
			// starts with it gone.
			await Navigation.RemovePopupPageAsync (loading, true);
					
			if (response.Success) {
				await DisplayAlert (AppResources.richiesta_inviata, AppResources.biglietto_attesa_destinatario, "OK");
				// On success, the page beneath is popped first, then this popup.
				await Navigation.PopAsync ();
				await Navigation.PopPopupAsync (true);
				return;
			}
			// Checks run in order: connection failure, expired session (the root is replaced by
			// Login), then a generic transfer error.
			if (response.InnerException != null) {
				await DisplayAlert (AppResources.attenzione, AppResources.applicazione_offline, "OK");
				return;
			}
			if (response.Unauthorized) {
				await DisplayAlert (AppResources.attenzione, AppResources.sessione_scaduta, "Ok");
				Application.Current.MainPage = new NavigationPage (new Login ());
				return;
			}
			await DisplayAlert (AppResources.attenzione, AppResources.errore_trasferimento, "OK");
		}
	}
}
