/*
 * Shows the signed-in user's tickets in two bound lists, valid and expired, and reloads them from
 * the API when the page appears, on pull-to-refresh and on an "OnNotification" message.
 * RefreshList checks the stored session, fetches both lists one after the other and refills the
 * collections in place. Only on the notification path does it offer to open the first pending or
 * available ticket whose ID was missing from the stored ID list. After the refresh on appearing,
 * UserUpdate sends the device push address to the server when it differs from the stored user's.
 * Tab taps switch list visibility and styles, and item taps open the detail page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IxneLio.Models;
using IxneLio.Utils;
using IxneLio.Resx;
using IxneLio.Interfaces;

namespace IxneLio.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TicketList : ContentPage
	{
		/// <summary>
		/// Cleared and refilled rather than replaced, so the bound list views get change
		/// notifications for the new items.
		/// </summary>
		public ObservableCollection<Ticket> TicketItems { get; set; }
		public ObservableCollection<Ticket> TicketItemsExpired { get; set; }
		/// <summary>
		/// Set as soon as a device address is resolved, so later calls return at once even when no
		/// user exists or the server update fails.
		/// </summary>
		bool firstUserUpdate;
		/// <summary>
		/// Makes a second notification that arrives while a notification refresh is still awaiting
		/// get ignored instead of running a second refresh.
		/// </summary>
		bool openFromNotification;
        /// <summary>
        /// Limits the offline (cached data) alert to one per page instance.
        /// </summary>
        bool cacheAlertShowed;

		public TicketList()
		{
			DependencyService.Get<ILogCustom>().LogCustom("init TicketList");
			InitializeComponent();

			TicketItems = new ObservableCollection<Ticket>();
			TicketItemsExpired = new ObservableCollection<Ticket>();

			// Lets the XAML bindings to TicketItems and TicketItemsExpired resolve against this
			// page.
			Content.BindingContext = this;

			//Da chiamare quando segnalo di aver aperto il biglietto dal push notification
			MessagingCenter.Subscribe<App>(this, "OnNotification", async (sender) =>
			{
                if (openFromNotification)
                {
                    return;
                }
				DependencyService.Get<ILogCustom>().LogCustom("TicketList OnNotification");
				openFromNotification = true;
				// Passing true is the only way RefreshList raises the new-ticket popup.
				await RefreshList(true);
				openFromNotification = false;
			});

		}

		protected async override void OnAppearing()
		{
			// The list refresh runs first; if the session is gone it has already sent the app back
			// to Login before UserUpdate runs.
			await RefreshList();
			await UserUpdate();
		}
		private async void OnRefresh(object sender, EventArgs e)
		{
			await RefreshList();
			// Both indicators are reset because either list may have started the pull-to-refresh.
			listView.IsRefreshing = false;
			listViewExpired.IsRefreshing = false;
		}


		private async Task UserUpdate()
		{
            if (firstUserUpdate)
            {
                return;
            }

			string deviceAddress = DependencyService.Get<INotificationToken>().GetNotificationCode();
			DependencyService.Get<ILogCustom>().LogCustom("deviceAddress: " + deviceAddress);

			// An empty live token falls back to the saved "userToken"; a missing key counts as
			// empty and ends the method without setting the flag, so the next appearance tries
			// again.
			if (deviceAddress == "")
			{
				DependencyService.Get<ILogCustom>().LogCustom("NO deviceAddress, load from saved");

				try
				{
					deviceAddress = AppDataUtils.GetAppData<string>("userToken");
				}
				catch (KeyNotFoundException)
				{
					deviceAddress = "";
				}

				if (deviceAddress == "")
				{
					return;
				}
			}
			DependencyService.Get<ILogCustom>().LogCustom("deviceAddress post load: " + deviceAddress);

			firstUserUpdate = true;

			//ios = 2, android = 1
			int deviceOSTypeId = Device.RuntimePlatform == Device.iOS ? 2 : 1;

			ApplicationUser applicationUser = AppDataUtils.GetCurrentApplicationUser();

			// No server call when nobody is logged in or the server already holds this address.
			if (applicationUser == null || applicationUser.DeviceAddress == deviceAddress)
			{
				return;
			}

			DisplayLoading(true);

			// Saved before the API call, so it is available as the fallback even if the update
			// fails.
			AppDataUtils.SaveAppData("userToken", deviceAddress);

			UpdateUserResponse response = await ApiManager.UpdateUser(
				applicationUser.WalletUserToken,
				applicationUser.ApplicationUserId,
				applicationUser.ApplicationTokenId,
				applicationUser.PhoneNumber,
				applicationUser.Password,
				applicationUser.Name,
				applicationUser.LastName,
				applicationUser.Email,
				applicationUser.City,
				deviceAddress,
				deviceOSTypeId,
				applicationUser.LastLogin,
				applicationUser.IsEnabled,
				applicationUser.Address,
				applicationUser.ZipCode,
				applicationUser.Country,
				false);

			// Only a successful update changes the local user record; on failure it keeps the old
			// address.
			if (response.Success)
			{
				applicationUser.DeviceAddress = deviceAddress;
				applicationUser.DeviceOSTypeId = deviceOSTypeId;
                AppDataUtils.SaveCurrentApplicationUser(applicationUser);
			}

			DisplayLoading(false);

		}

		private async Task RefreshList(bool _openFromNotification = false)
		{
			ApplicationUser applicationUser = AppDataUtils.GetCurrentApplicationUser();
			if (applicationUser == null)
			{
				await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");

				App.Current.MainPage = new NavigationPage(new Login());
				return;
			}

			DisplayLoading(true);
			GetTicketListResponse response = await ApiManager.GetTicketList(applicationUser.WalletUserToken, TicketFilterEnum.OnlyValid, false);
			GetTicketListResponse responseExpired = await ApiManager.GetTicketList(applicationUser.WalletUserToken, TicketFilterEnum.OnlyExpired, false);

			DisplayLoading(false);

            // Errors are reported only when both calls fail, checked in order: network exception,
            // then unauthorized, then a generic error. If just one fails, its list keeps its
            // previous contents.
            if (!response.Success && !responseExpired.Success)
            {
                
				if (response.InnerException != null || responseExpired.InnerException != null)
                {
                    await DisplayAlert(AppResources.attenzione, AppResources.applicazione_offline, "OK");
                    return;
                }

				if (response.Unauthorized || responseExpired.Unauthorized)
				{
					await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");

					App.Current.MainPage = new NavigationPage(new Login());
					return;
				}
				
				await DisplayAlert(AppResources.errore, AppResources.errore_lista, "OK");
                return;
            }

			//valid list
			if (response.Success)
			{
				bool openNewTicket = false;
				String KEY_SHOWED_TICKETS = "TicketShowedList";
				List<int> ticketsShowedId = new List<int>();
				List<int> ticketListId = new List<int>();

				try
				{
					// IDs saved by the previous successful refresh; a missing key leaves the list
					// empty.
					ticketsShowedId = AppDataUtils.GetAppData<List<int>>(KEY_SHOWED_TICKETS) ?? new List<int>();
				}
				catch (KeyNotFoundException) { }

				List<Ticket> ticketList = response.Data;
				TicketItems.Clear();
				Ticket ticketToShow = new Ticket();
				for (int i = 0; i < ticketList.Count; i++)
				{
					TicketItems.Add(ticketList[i]);

					if (!openNewTicket)
					{
						//sent, received
						if (ticketList[i].TicketTransferStatusId == (int)TicketStatusTransferEnum.Pending || ticketList[i].TicketTransferStatusId == (int)TicketStatusTransferEnum.Available)
						{
							// With no stored IDs, nothing counts as new, so a first load never
							// pops up. Example: stored {1,2}, response 1,2,3 with 3 pending: from
							// a notification, ticket 3 is chosen; later matches are skipped.
							if (ticketsShowedId.Count > 0 && ticketsShowedId.IndexOf(ticketList[i].TicketId) == -1)
							{
								if (_openFromNotification)
								{
									openNewTicket = true;
									ticketToShow = ticketList[i];
								}
							}
						}
					}

					// Every returned ID, whatever its status, becomes the new baseline, so a
					// ticket first seen on an ordinary refresh never triggers the popup later.
					ticketListId.Add(ticketList[i].TicketId);
				}

				// An empty response keeps the old baseline instead of wiping it.
				if (ticketListId.Count > 0)
				{
					AppDataUtils.SaveAppData(KEY_SHOWED_TICKETS, ticketListId);
				}

				if (openNewTicket)
				{
					DependencyService.Get<ILogCustom>().LogCustom("DisplayAlert popup");
					// Returns true when the user picks the "go to ticket" button.
					bool openTicket = await DisplayAlert("", AppResources.ricevuto_biglietto + ticketToShow.EventName + ".", AppResources.vai_al_biglietto, AppResources.chiudi);
					if (openTicket)
					{
						Navigation.PushAsync(new DetailTicketActive(ticketToShow, false));
					}
				}

				if (response.Cached && !cacheAlertShowed)
				{
					cacheAlertShowed = true;
					await DisplayAlert(AppResources.attenzione, AppResources.applicazione_offline, "OK");
				}

			}

			//expired list
			if (responseExpired.Success)
			{
				List<Ticket> ticketList = responseExpired.Data;
				TicketItemsExpired.Clear();
				for (int i = 0; i < ticketList.Count; i++)
				{
					TicketItemsExpired.Add(ticketList[i]);
				}
			}
		}

		private void OnTappedValidi(object sender, EventArgs e)
		{
			changeTabColor(0);

			listView.IsVisible = true;
			listViewExpired.IsVisible = false;
		}

		private void OnTappedScaduti(object sender, EventArgs e)
		{
			changeTabColor(1);

			listView.IsVisible = false;
			listViewExpired.IsVisible = true;
		}

		private void OnPositionSelected(object sender, int newPosition)
		{
			changeTabColor(newPosition);
		}

		/// <summary>
		/// 1 selects the expired tab; any other value selects the valid tab. Only styles change
		/// here; list visibility is set by the tap handlers.
		/// </summary>
		private void changeTabColor(int tabNumber)
		{
			if (tabNumber == 1)
			{
				labelValidi.Style = (Style)Resources["tabLabelDeselected"];
				labelScaduti.Style = (Style)Resources["tabLabelSelected"];

				tabValidi.Style = (Style)Resources["tabDeselected"];
				tabScaduti.Style = (Style)Resources["tabSelected"];

			}
			else
			{
				labelValidi.Style = (Style)Resources["tabLabelSelected"];
				labelScaduti.Style = (Style)Resources["tabLabelDeselected"];

				tabValidi.Style = (Style)Resources["tabSelected"];
				tabScaduti.Style = (Style)Resources["tabDeselected"];
			}
		}
		private void DisplayLoading(bool display)
		{
			// One chained assignment sets the container, the indicator's visibility and its
			// spinning to the same value.
			activityIndicatorContainer.IsVisible = activityIndicator.IsVisible = activityIndicator.IsRunning = display;
		}

		private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var item = e.Item as Ticket;
			Navigation.PushAsync(new DetailTicketActive(item, false));
		}

		private void listViewExpired_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var item = e.Item as Ticket;
			// The true flag marks the ticket as expired for the detail page; valid taps pass
			// false.
			Navigation.PushAsync(new DetailTicketActive(item, true));
		}

	}
}
