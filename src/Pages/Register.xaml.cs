/*
 * Runs a two-step phone registration. The first button checks the number and asks the server to
 * send a token, then reveals the token entry and swaps in the validate button. The validate button
 * checks both fields again and authorizes the user with the stored application token id. It then
 * authenticates with the password returned by that call, saves the user and replaces the app's
 * root page. A loading indicator covers every server call.
 */
using System;
using IxneLio.Extensions;
using IxneLio.Models;
using IxneLio.Resx;
using IxneLio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register : ContentPage
    {
        /// <summary>
        /// Set only after a successful token request, which is also the only path that shows the
        /// validate button.
        /// </summary>
        int applicationTokenId;

        public Register()
        {
            InitializeComponent();
        }

        async void OnTokenRequestButtonClicked(object sender, EventArgs e)
        {
            var phoneNumber = phoneNumberEntry.Text;

            if (!ValidationUtils.IsPhoneNumber(phoneNumber))
            {
                await DisplayAlert(AppResources.errore, AppResources.numero_non_valido, "OK");
                return;
            }

            // The indicator is hidden again before either result branch runs, so alerts never show
            // over the loading overlay.
            DisplayLoading(true);
            VerifyPhoneNumberResponse res = await ApiManager.VerifyPhoneNumber(phoneNumber);
            DisplayLoading(false);
            if (res.Success)
            {
                //UI
                step1Label.IsVisible = false;
                step2Label.IsVisible = true;
                tokenEntryContainer.IsVisible = true;
                tokenRequestButton.IsVisible = false;
                tokenValidateButton.IsVisible = true;
				//set applicationTokenId
                applicationTokenId = res.Data.ApplicationTokenId;
            }
			else
            {
				if (res.InnerException != null)
				 await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
                else
				 await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
    }
        }

        async void OnTokenValidateButtonClicked(object sender, EventArgs e)
        {
            #region Check fields
            String phoneNumber = phoneNumberEntry.Text;
            var token = tokenEntry.Text;

            if (!ValidationUtils.IsPhoneNumber(phoneNumber))
            {
                await DisplayAlert(AppResources.errore, AppResources.numero_non_valido, "OK");
                return;
            }
            if (String.IsNullOrWhiteSpace(token))
            {
                await DisplayAlert(AppResources.errore, AppResources.token_obbligatorio, "OK");
                return;
            }
            #endregion

            DisplayLoading(true);
            // Loading stays visible across both server calls and is hidden in each branch before
            // any alert.
            AuthorizeUserResponse res = await ApiManager.AuthorizeUser(applicationTokenId, phoneNumber, token);
            if (res.Success)
            {
                // The password used here comes from the authorization response, not from the user.
                AuthenticateUserResponse responseAuth = await ApiManager.AuthenticateUser(phoneNumber, res.Data.Password);
                DisplayLoading(false);

                if (responseAuth.Success)
                {
                    ApplicationUser applicationUser = responseAuth.Data.ApplicationUser;
                    // The security token is copied onto the user object so that it is saved along
                    // with the user.
                    applicationUser.WalletUserToken = responseAuth.Data.SecurityToken;
					AppDataUtils.SaveCurrentApplicationUser(applicationUser);
					Application.Current.MainPage = App.SetUpCustomTabbedPage();
				}
				else
                    await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
			}
			else
            {
				DisplayLoading(false);
				// An inner exception gets the generic error; otherwise the server rejected the
				// number and token pair.
				if (res.InnerException != null)
					 await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
				else
                        await DisplayAlert(AppResources.errore, AppResources.numero_token_errati, "OK");
            }
        }

		void DisplayLoading(Boolean display) 
		{
			// The chained assignment gives the container's visibility and the indicator's
			// visibility and running state the same value.
			activityIndicatorContainer.IsVisible = activityIndicator.IsVisible = activityIndicator.IsRunning = display;
    }
    }
}
