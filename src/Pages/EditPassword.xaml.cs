/*
 * Lets the current user change their password. Three entry fields are checked: none may be blank,
 * the first must equal the password stored with the saved user, and the two new ones must match.
 * Only then is the whole profile of the saved user sent through ApiManager.UpdateUser with the new
 * password. The loading indicator is shown around that call. On success the new password is
 * written back into the saved user; on failure the alert shown depends on what the response
 * reports.
 */
using System;

using Xamarin.Forms;
using Newtonsoft.Json;

using Xamarin.Forms.Xaml;
using IxneLio.Models;
using IxneLio.Utils;

namespace IxneLio.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class EditPassword : ContentPage
    {
        public EditPassword ()
        {
            InitializeComponent ();
        }


        /// <summary>
        /// Pops this page off the navigation stack without awaiting the returned task.
        /// </summary>
        private void backPage(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }


        async void OnUpdateButtonClicked(object sender, EventArgs e)
        {
            // The saved user supplies both the password to check and every other profile field,
            // which is resent unchanged in the update.
            ApplicationUser currentAppUser = AppDataUtils.GetCurrentApplicationUser();

            string oldPass = this.oldPassword.Value;
            string newPass = this.newPassword.Value;
            string newPass2 = this.newPassword2.Value;

            // Whitespace-only input counts as missing, so a value like "   " stops here before any
            // comparison.
            if(String.IsNullOrWhiteSpace(oldPass) 
                || String.IsNullOrWhiteSpace(newPass) 
                || String.IsNullOrWhiteSpace(newPass2))
            {
                await DisplayAlert("Errore", "Password obbligatoria.", "OK");
                return;
            }

            // Compared with the locally saved password only, so a mismatch returns before any
            // server call.
            if(oldPass != currentAppUser.Password)
            {
                await DisplayAlert("Errore", "La password attuale non corrisponde.", "OK");
                return;
            }

            if(newPass != newPass2)
            {
                await DisplayAlert("Errore", "Le nuove password non sono corrispondenti.", "OK");
                return;
            }

            // Maps iOS to 2 and every other platform to 1.
            int deviceType = Xamarin.Forms.Device.OS == TargetPlatform.iOS ? 2 : 1;

            this.DisplayLoading(true);

            Models.UpdateUserResponse updateResponse = 
                await ApiManager.UpdateUser(
                    currentAppUser.WalletUserToken,
                    currentAppUser.ApplicationUserId,
                    currentAppUser.ApplicationTokenId,
                    currentAppUser.PhoneNumber,
                    newPass,
                    currentAppUser.Name,
                    currentAppUser.LastName,
                    currentAppUser.Email,
                    currentAppUser.City,
                    currentAppUser.DeviceAddress,
                    deviceType,
                    currentAppUser.LastLogin,
                    currentAppUser.IsEnabled,
                    currentAppUser.Address,
                    currentAppUser.ZipCode,
                    currentAppUser.Country,
                    false
                );

            this.DisplayLoading(false);

            if(updateResponse.Success)
            {
                // The local copy changes only after the server reports success, so a failed update
                // leaves the old password saved.
                currentAppUser.Password = newPass;
                AppDataUtils.SaveCurrentApplicationUser(currentAppUser);

                await DisplayAlert(Resx.AppResources.aggiornamento_effettuato, Resx.AppResources.password_aggiornata, "OK");
            }
            else
            {
                // InnerException is checked first, so a response carrying both an exception and
                // Unauthorized shows the offline alert.
                if (updateResponse.InnerException != null)
                {
                    await DisplayAlert(Resx.AppResources.attenzione, Resx.AppResources.applicazione_offline, "OK");
                }
                else if (updateResponse.Unauthorized)
                {
                    await DisplayAlert(Resx.AppResources.attenzione, Resx.AppResources.sessione_scaduta, "Ok");
                    // Replacing MainPage discards the whole navigation stack, including this page,
                    // and starts again from Login.
                    Application.Current.MainPage = new NavigationPage(new Login());
                }
                else
                {
                    await DisplayAlert(Resx.AppResources.errore, Resx.AppResources.verificato_errore, "OK");
                }
            }

        }

        private void DisplayLoading(bool display)
        {
            // One chained assignment sets the container's visibility, the indicator's visibility
            // and its running state to the same flag.
            this.activityIndicatorContainer.IsVisible = this.activityIndicator.IsVisible = this.activityIndicator.IsRunning = display;
        }

        void OnBackButtonTapped(object sender, EventArgs e)
        {
            // Same behaviour as backPage.
            this.Navigation.PopAsync ();
        }


    }
}
