/*
 * Shows the stored current user on a profile page and lets them edit some fields, open the
 * password editor, or log out. The constructor binds the page to the stored user record. Logout
 * and update each reload that record from AppDataUtils and send the whole record to
 * ApiManager.UpdateUser, with the loading indicator shown during the await. Logout then clears
 * local data and restarts at Login whatever the response. Update saves the edited fields locally
 * only when the server reports success.
 */
using System;
using IxneLio.Models;
using IxneLio.Resx;
using IxneLio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        public Profile()
        {
            InitializeComponent();

            // The page binds to the user record as it was stored when the page was constructed.
            var applicationUser = AppDataUtils.GetCurrentApplicationUser();
            BindingContext = applicationUser;
        }

        private void EditPassword(object sender, EventArgs e)
        {
            // The push is not awaited, so the handler returns before the password page appears.
            Navigation.PushAsync(new EditPassword());
        }

        private async void OnLogoutButtonClicked(object sender, EventArgs e)
        {
            // The result is true only when the "OK" (accept) button is chosen.
            bool result = await DisplayAlert("", AppResources.vuoi_logout, "OK", "Cancel");
            if (result)
            {
                DisplayLoading(true);
                var applicationUser = AppDataUtils.GetCurrentApplicationUser();
                // Stored values are sent unchanged, except that an empty string goes in the device
                // address position and the final flag is false.
                var response = await ApiManager.UpdateUser(applicationUser.WalletUserToken,
                                                      applicationUser.ApplicationUserId,
                                                      applicationUser.ApplicationTokenId,
                                                      applicationUser.PhoneNumber,
                                                      applicationUser.Password,
                                                      applicationUser.Name,
                                                      applicationUser.LastName,
                                                      applicationUser.Email,
                                                      applicationUser.City,
                                                      "",
                                                      applicationUser.DeviceOSTypeId,
                                                      applicationUser.LastLogin,
                                                      applicationUser.IsEnabled,
                                                      applicationUser.Address,
                                                      applicationUser.ZipCode,
                                                      applicationUser.Country,
                                                      false);
                DisplayLoading(false);
                // Local data is deleted before the root page is replaced, so the Login page starts
                // without a stored user.
                AppDataUtils.DeleteAppData();
                // Setting a new root NavigationPage discards the whole current navigation stack,
                // including this page.
                Application.Current.MainPage = new NavigationPage(new Login());
            }
        }

        private async void OnUpdateButtonClicked(object sender, EventArgs e)
        {
            // Entry values are taken as they are and sent directly to the server.
            var email = emailEntry.Value;
            var name = nameEntry.Value;
            var lastname = lastnameEntry.Value;
            var country = countryEntry.Value;
            var address = addressEntry.Value;
            // For example, iOS sends 2 and Android sends 1, which is also the value for any other
            // platform.
            var deviceOSTypeId = (Device.OS == TargetPlatform.iOS) ? 2 : 1;
            DisplayLoading(true);
            var applicationUser = AppDataUtils.GetCurrentApplicationUser();
            var response = await ApiManager.UpdateUser(applicationUser.WalletUserToken,
                                                      applicationUser.ApplicationUserId,
                                                      applicationUser.ApplicationTokenId,
                                                      applicationUser.PhoneNumber,
                                                      applicationUser.Password,
                                                      name,
                                                      lastname,
                                                      email,
                                                      applicationUser.City,
                                                      applicationUser.DeviceAddress,
                                                      deviceOSTypeId,
                                                      applicationUser.LastLogin,
                                                      applicationUser.IsEnabled,
                                                      address,
                                                      applicationUser.ZipCode,
                                                      country,
                                                      false);

            DisplayLoading(false);

            // The branches are checked in order, so a response with both InnerException and
            // Unauthorized set shows the offline message.
            if (response.Success)
            {
                // The local record changes only after the server accepts the update. On any
                // failure, the stored user keeps its old values.
                applicationUser.Name = name;
                applicationUser.LastName = lastname;
                applicationUser.Email = email;
                applicationUser.Address = address;
                applicationUser.Country = country;
                AppDataUtils.SaveCurrentApplicationUser(applicationUser);
                await DisplayAlert(AppResources.aggiornamento_effettuato, AppResources.dati_salvati, "OK");
            }
            else if (response.InnerException != null)
            {
                await DisplayAlert(AppResources.attenzione, AppResources.applicazione_offline, "OK");
            }
            else if (response.Unauthorized)
            {
                await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");
                // Unlike logout, this path does not delete the local app data before returning to
                // Login.
                Application.Current.MainPage = new NavigationPage(new Login());
            }
            else
            {
                await DisplayAlert(AppResources.errore, AppResources.errore_salvataggio, "OK");
            }
        }

        private void DisplayLoading(bool display)
        {
            // The chained assignment sets the container visibility, the indicator visibility and
            // the running state to the same value.
            activityIndicatorContainer.IsVisible = activityIndicator.IsVisible = activityIndicator.IsRunning = display;
        }
    }
}
