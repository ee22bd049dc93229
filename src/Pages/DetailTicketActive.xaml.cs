using FFImageLoading.Forms;
using IxneLio.Models;
using IxneLio.Pages.Popup;
using IxneLio.Resx;
using IxneLio.Utils;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace IxneLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailTicketActive : ContentPage
    {
        /// <summary>
        /// Non-zero only with the id constructor. It makes OnAppearing fetch the ticket.
        /// </summary>
        private int ticketId = 0;
        private IxneLio.Models.Ticket ticket;
        private bool expired = false;
        private bool inTransfer = false;


        /// <summary>
        /// Nothing is bound until OnAppearing fetches the ticket, so ticket stays null before that.
        /// </summary>
        public DetailTicketActive(int ticketId, bool expired = false)
        {
            InitializeComponent();
            this.ticketId = ticketId;
            this.expired = expired;
        }

        /// <summary>
        /// Builds at once from the given ticket, and OnAppearing then does nothing because ticketId
        /// stays 0.
        /// </summary>
        public DetailTicketActive(IxneLio.Models.Ticket ticket, bool expired = false)
        {
            InitializeComponent();

            this.expired = expired;

            createTicketUI(ticket);

        }

        /// <summary>
        /// Branch order decides what shows. Finished states, including the expired flag, hide
        /// transfer, QR and image. Pending shows accept and refuse. InTransfer turns the transfer
        /// button into cancel. Only the remaining case gets a QR.
        /// </summary>
        private void createTicketUI(IxneLio.Models.Ticket ticket)
        {
            this.ticket = ticket;
            BindingContext = ticket;

            if (expired || ticket.TicketStatusId == (int)TicketStatusEnum.Used || ticket.TicketStatusId == (int)TicketStatusEnum.UsedAlt || ticket.TicketStatusId == (int)TicketStatusEnum.Cancelled || ticket.TicketTransferStatusId == (int)TicketStatusTransferEnum.Refused || ticket.TicketTransferStatusId == (int)TicketStatusTransferEnum.Transferred)
            {
                transfertButton.IsVisible = false; qrCodeContainer.IsVisible = false;
                imageContainer.IsVisible = false;
            }
            else if (ticket.TicketTransferStatusId == (int)TicketStatusTransferEnum.Pending)
            {
                accettaRifiutaContainer.IsVisible = true;
                transfertButton.IsVisible = false;
                qrCodeContainer.IsVisible = false;
                imageContainer.IsVisible = false;

            }
            else
            {
                if (ticket.TicketTransferStatusId == (int)TicketStatusTransferEnum.InTransfer)
                {
                    inTransfer = true;
                    transfertButton.Text = AppResources.annulla_trasferimento;
                    qrCodeContainer.IsVisible = false;
                    imageContainer.IsVisible = false;
                }
                else
                    GenerateQRCode(ticket);



            }

        }



        /// <summary>
        /// Runs on every appearance, so the detail is fetched again after returning from a pushed
        /// page.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (ticketId <= 0)
                return;

            var user = AppDataUtils.GetCurrentApplicationUser();

            // A missing user is treated as an expired session, and the whole navigation is
            // replaced by Login.
            if (user == null)
            {
                await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");
                Application.Current.MainPage = new NavigationPage(new Login());
                return;
            }

            DisplayLoading(true);
            var lResponse = await ApiManager.GetTicketDetail(user.WalletUserToken, ticketId);
            DisplayLoading(false);

            if (lResponse.Success)
            {
                var ticket = lResponse.Data;
                createTicketUI(ticket);
            }
            else
            {
                // Only Unauthorized leaves the page. Other failures show an alert and leave the
                // page as XAML built it.
                if (lResponse.Unauthorized)
                {
                    await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");
                    Application.Current.MainPage = new NavigationPage(new Login());
                }
                else
                    await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
            }


        }



        /// <summary>
        /// Encodes BarCode at 200×200 and fills the parent RelativeLayout. Tapping it opens
        /// TicketQRCode.
        /// </summary>
        private void GenerateQRCode(IxneLio.Models.Ticket ticket)
        {
            var qrcodeImage = new ZXingBarcodeImageView
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 200,
                WidthRequest = 200,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            qrcodeImage.BarcodeFormat = BarcodeFormat.QR_CODE;
            qrcodeImage.BarcodeOptions.Width = 200;
            qrcodeImage.BarcodeOptions.Height = 200;
            qrcodeImage.BarcodeValue = ticket.BarCode;


            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnQRCodeClicked;
            qrcodeImage.GestureRecognizers.Add(tapGestureRecognizer);




            qrCodeContainer.Children.Add(qrcodeImage, null, null,
                                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                                        Constraint.RelativeToParent((parent) => { return parent.Height; }));

        }

        private void OnBackButtonTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void DisplayLoading(bool display)
        {
            // IsRunning drives the host's "(caricamento...)" line, and the container is toggled
            // with it.
            activityIndicatorContainer.IsVisible = activityIndicator.IsVisible = activityIndicator.IsRunning = display;
        }

        private void OnAddressTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new TicketMap(this.ticket));
        }

        private void OnQRCodeClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new TicketQRCode(this.ticket));
        }

        private void OnTicketGalleryClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new TicketGallery(this.ticket));
        }

        /// <summary>
        /// Without a seat map the tap does nothing.
        /// </summary>
        private void OnSeatMapClicked(object sender, EventArgs e)
        {
            if (ticket.HasSeatMap)
                Navigation.PushAsync(new TicketSeatMap(this.ticket));

        }

        private async void OnPriceClicked(object sender, EventArgs e)
        {
            var lInfoPrice = new InfoPrice(this.ticket);
            await Navigation.PushPopupAsync(lInfoPrice);
        }

        private async void OnFiscalClicked(object sender, EventArgs e)
        {
            var infoFiscali = new InfoFiscali(this.ticket);
            await Navigation.PushPopupAsync(infoFiscali);
        }

        /// <summary>
        /// inTransfer, set in createTicketUI, decides the role. True cancels the transfer through
        /// RecallTicket. Otherwise a transfer starts, as a pushed page on iOS and as a popup
        /// elsewhere.
        /// </summary>
        private async void transfertButton_Clicked(object sender, EventArgs e)
        {

            if (inTransfer)
            {
                var deleteTransfer = await DisplayAlert("", AppResources.vuoi_annullare, "OK", "Cancel");

                if (deleteTransfer)
                {
                    var user = AppDataUtils.GetCurrentApplicationUser();
                    DisplayLoading(true);
                    NullDataResponse lResponse = await ApiManager.RecallTicket(user.WalletUserToken, ticket.TicketId);
                    DisplayLoading(false);

                    // Checked in this order: Success, then InnerException for offline, then
                    // Unauthorized back to Login, then a generic error. Reject and accept use the
                    // same order.
                    if (lResponse.Success)
                    {
                        await DisplayAlert("", AppResources.trasferimento_annullato, "OK");
                        // After a completed action the page closes instead of refreshing itself.
                        await Navigation.PopAsync();

                    }
                    else if (lResponse.InnerException != null)
                    {
                        await DisplayAlert(AppResources.attenzione, AppResources.applicazione_offline, "OK");
                    }
                    else if (lResponse.Unauthorized)
                    {
                        await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");
                        Application.Current.MainPage = new NavigationPage(new Login());
                    }
                    else
                        await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
                }
            }
            else
            {
                var device = Device.RuntimePlatform;
                if (device == Device.iOS)
                {
                    var transfertIOS = new TransfertPopupIos(ticket.TicketId);
                    await Navigation.PushAsync(transfertIOS);
                }
                else
                {
                    await PopupNavigation.PushAsync(new TransfertPopup(ticket.TicketId));
                }
            }


        }

        /// <summary>
        /// createTicketUI shows accettaRifiutaContainer only for Pending transfers.
        /// </summary>
        private async void rejectTicket_Clicked(object sender, EventArgs e)
        {
            var refuseTicket = await DisplayAlert("", AppResources.vuoi_rifiutare, "OK", "Cancel");

            if (refuseTicket)
            {
                var user = AppDataUtils.GetCurrentApplicationUser();
                DisplayLoading(true);
                NullDataResponse lResponse = await ApiManager.RefuseTicket(user.WalletUserToken, ticket.TicketId);
                DisplayLoading(false);

                if (lResponse.Success)
                {
                    await DisplayAlert("", AppResources.biglietto_rifiutato, "OK");
                    await Navigation.PopAsync();

                }
                else if (lResponse.InnerException != null)
                {
                    await DisplayAlert(AppResources.attenzione, AppResources.applicazione_offline, "OK");
                }
                else if (lResponse.Unauthorized)
                {
                    await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");
                    Application.Current.MainPage = new NavigationPage(new Login());
                }
                else
                    await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
            }
        }

        /// <summary>
        /// Same flow as reject, calling AcceptTicket instead.
        /// </summary>
        private async void acceptTicket_Clicked(object sender, EventArgs e)
        {
            var acceptTicket = await DisplayAlert("", AppResources.vuoi_biglietto, "OK", "Cancel");

            if (acceptTicket)
            {
                var user = AppDataUtils.GetCurrentApplicationUser();
                DisplayLoading(true);
                NullDataResponse lResponse = await ApiManager.AcceptTicket(user.WalletUserToken, ticket.TicketId);
                DisplayLoading(false);

                if (lResponse.Success)
                {
                    await DisplayAlert("", AppResources.biglietto_accettato, "OK");
                    await Navigation.PopAsync();

                }
                else if (lResponse.InnerException != null)
                {
                    await DisplayAlert(AppResources.attenzione, AppResources.applicazione_offline, "OK");
                }
                else if (lResponse.Unauthorized)
                {
                    await DisplayAlert(AppResources.attenzione, AppResources.sessione_scaduta, "Ok");
                    Application.Current.MainPage = new NavigationPage(new Login());
                }
                else
                    await DisplayAlert(AppResources.errore, AppResources.verificato_errore, "OK");
            }

        }
    }
}
