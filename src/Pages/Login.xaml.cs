/*
 * Login screen that checks the phone number and password, calls the authentication API, and saves
 * the returned user with its security token and login time before swapping in the tabbed main
 * page. Failed logins show an alert, and the message depends on whether the response carries an
 * exception. The back button must be pressed twice within two seconds to leave, using a flag
 * shared with a delayed reset task.
 */
using System;
using System.Threading.Tasks;
using IxneLio.Interfaces;
using IxneLio.Models;
using IxneLio.Resx;
using IxneLio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Set by the first back press and cleared two seconds later. While it is set, the next
        /// back press is not intercepted.
        /// </summary>
        bool toClose;
        public Login()
        {
            InitializeComponent();
        }

        async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            var phoneNumber = phoneNumberEntry.Text;
            var password = passwordEntry.Text;

            if (!ValidationUtils.IsPhoneNumber(phoneNumber))
            {
                await DisplayAlert(AppResources.errore, AppResources.numero_non_valido, "OK");
                return;
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                await DisplayAlert(AppResources.errore, AppResources.password_obbligatoria, "OK");
                return;
            }
            DisplayLoading(true);

            var response = await ApiManager.AuthenticateUser(phoneNumber, password);
            // Hidden before branching, so the indicator stops on both success and failure.
            DisplayLoading(false);
            if (response.Success)
            {
                var applicationUser = response.Data.ApplicationUser;
                applicationUser.WalletUserToken = response.Data.SecurityToken;
                applicationUser.LastLogin = DateTime.Now;

                AppDataUtils.SaveCurrentApplicationUser(applicationUser);

                // Replacing MainPage instead of pushing drops this page's navigation stack.
                Application.Current.MainPage = App.SetUpCustomTabbedPage();
                return;
            }
            
            // A non-null InnerException gets the generic error; otherwise the failure is reported
            // as a wrong number or password.
            if(response.InnerException != null){
                await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
            } else {
              await DisplayAlert(AppResources.errore, AppResources.numero_password_errati, "OK");
            }
            
        }

        async void OnRegisterButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Register());
        }

        void DisplayLoading(bool display)
        {
            activityIndicatorContainer.IsVisible = activityIndicator.IsVisible = activityIndicator.IsRunning = display;
        }

		protected override bool OnBackButtonPressed()
		{
			// Returning false lets the platform handle back normally. Returning true below
			// consumes the press.
			if(toClose)
			{
				return false;
			}
			// Not awaited, so the handler returns at once while the delay runs.
			resetClose();
			toClose = true;
			DependencyService.Get<IToastCustom>().ToastCustom(AppResources.premi_ancora);
			return true;
		}

		private async void resetClose()
		{
			await Task.Delay(2000);
			toClose = false;
		}
    }
}
