/*
 * Popup page that binds to the Ticket it is given and closes when the img element is tapped, by
 * popping the topmost popup from the popup stack.
 */
using IxneLio.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InfoPrice : Rg.Plugins.Popup.Pages.PopupPage
	{
		public InfoPrice (Ticket ticket)
		{
			InitializeComponent ();
			BindingContext = ticket;

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += tapImage_Tapped;
			img.GestureRecognizers.Add(tapGestureRecognizer);
		}
		private async void tapImage_Tapped(object sender, System.EventArgs e)
		{
			await Navigation.PopPopupAsync(true);
		}
	}
}
