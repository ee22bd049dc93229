/*
 * Starts the app: sets the Italian culture as the default for every new thread, then on iOS and
 * Android swaps in the device culture for resources and thread locale. It loads the stored user
 * through AppDataUtils and picks the first page from it: the tabbed ticket and profile view when a
 * user is saved, otherwise a login page inside navigation. Push notification events are forwarded
 * as an "OnNotification" message through MessagingCenter. Taps on notifications are debounced by
 * the notificationShowed flag and a timer that clears it.
 */
using System;

using Xamarin.Forms;
using IxneLio.Extensions;
using IxneLio.Interfaces;
using IxneLio.Models;
using IxneLio.Pages;
using IxneLio.Utils;
using IxneLio.Resx;
using Plugin.FirebasePushNotification;
using FFImageLoading.Forms;
using System.Globalization;

namespace IxneLio
{
	public partial class App : Application
	{
		public App ()
		{
			// Set before InitializeComponent so that any parsing or formatting done while the XAML
			// loads already uses this culture.
			CultureInfo cultureInfo = new CultureInfo("it-IT");
			CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
			CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
			InitializeComponent ();


			if (Device.RuntimePlatform == Device.iOS ||
			    Device.RuntimePlatform == Device.Android) {
				// On the two mobile platforms, the device culture replaces the Italian default set
				// above.
				CultureInfo ci = DependencyService.Get<ILocalize> ().GetCurrentCultureInfo ();
				AppResources.Culture = ci; // set the RESX for resource localization
				DependencyService.Get<ILocalize> ().SetLocale (ci); // set the Thread for locale-aware methods
			}

			var user = AppDataUtils.GetCurrentApplicationUser ();

			// A received notification is forwarded only on iOS. On other platforms nothing is sent
			// from here.
			CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					MessagingCenter.Send(this, "OnNotification");
				}
			};
			CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
			{
				// Ignores further taps for ten seconds after the first one, so a burst of openings
				// sends a single message.
				if (notificationShowed)
					return;
				notificationShowed = true;
				DependencyService.Get<ILogCustom>().LogCustom("OnNotificationOpened");
				Device.StartTimer(TimeSpan.FromSeconds(10), resetNotificationShowed);
				MessagingCenter.Send(this, "OnNotification");
			};


			// A saved user means the app skips login and opens straight on the tabs.
			if (user != null) {
				MainPage = SetUpCustomTabbedPage ();
			} else {
				MainPage = new NavigationPage (new Login ());
			}
		}

		bool notificationShowed = false;
		/// <summary>
		/// Timer callback for the debounce above. Returning false tells Device.StartTimer not to
		/// run it again, so the flag is cleared once per opened notification.
		/// </summary>
		public bool resetNotificationShowed()
		{
			DependencyService.Get<ILogCustom>().LogCustom("reset notificationShowed");
			notificationShowed = false;
			return false;
		}

		/// <summary>
		/// Builds one tab per entry of the parallel arrays below. Entries are matched by index, so
		/// all five arrays must keep the same length. The tabbed page is wrapped in a
		/// NavigationPage with its own bar hidden, so child pages can still push onto the stack.
		/// </summary>
		public static Page SetUpCustomTabbedPage ()
		{
			var tabbedPage = new CustomTabbedPage ();
			tabbedPage.FixedMode = true;
			tabbedPage.BarTextColor = Color.White;
			tabbedPage.BarTheme = CustomTabbedPage.BarThemeTypes.DarkWithAlpha;
			var tabTitles = new[] { "Ticket", AppResources.profilo };
			var icons = new[] { "iconTicketOrange", "iconUserOrange" };
			var tabColors = new[] { "#f07e26", "#f07e26" };
			var badgeCounts = new[] { 0, 0 };
			var badgeColors = new[] { "#000000", "#000000" };
			for (int i = 0; i < tabTitles.Length; i++) {
				var title = tabTitles [i];
				var color = tabColors [i];
				var badgeCount = badgeCounts [i];
				var badgeColor = badgeColors [i];
				var imageFile = icons [i];
				// Appends the extension to the base name, so "iconTicketOrange" loads
				// "iconTicketOrange.png".
				var icon = (FileImageSource)ImageSource.FromFile (string.Format("{0}.png", imageFile));

				Page page = null;

				// Index 0 is the ticket list and index 1 the profile. BlankTab is used only if the
				// arrays grow past two entries.
				if (i == 0) {
					page = new TicketList () { Title = title, Icon = icon };
				} else if (i == 1) {
					page = new Profile () { Title = title, Icon = icon };
				} else {
					page = new BlankTab () { Title = title, Icon = icon };
				}

				if(color != null)
				{
					page.SetTabColor (Color.FromHex (color));
				}
					
				page.SetBadgeCount (badgeCount);
				page.SetBadgeColor (Color.FromHex (badgeColor));

				tabbedPage.Children.Add (page);
			}

			NavigationPage.SetHasNavigationBar (tabbedPage, false);

			return new NavigationPage(tabbedPage);
		}

		protected override void OnStart ()
		{
		}

		protected override void OnSleep ()
		{
		}

		protected override void OnResume ()
		{
		}
	}
}
