/*
 * Shows a ticket: the constructor binds it for the XAML, then renders its BarCode value as a QR
 * code image placed in the layout container. A back tap pops this page.
 */
using System;
using IxneLio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace IxneLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketQRCode : ContentPage
    {
        public TicketQRCode(Ticket ticket)
        {
            // Must come before GenerateQRCode, which adds to the qrCodeContainer created here.
            InitializeComponent();
            this.BindingContext = ticket;
            GenerateQRCode(ticket);

        }

        void GenerateQRCode(Ticket ticket)
        {
            var img = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView()
            {
                Aspect = Aspect.AspectFill
            };

            img.BarcodeFormat = ZXing.BarcodeFormat.QR_CODE;
            img.BarcodeValue = ticket.BarCode;

            // Null x and y put the image at the container's origin, and both width and height
            // follow the parent's width, so the code stays square.
            qrCodeContainer.Children.Add(img,
                null,
                null,
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                })
            );
        }

        void OnBackButtonTapped(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }
    }
}
