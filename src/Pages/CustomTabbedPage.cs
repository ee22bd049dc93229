/*
 * Makes the back button need two presses within two seconds to close the tabbed page, with a toast
 * after the first press and a delayed reset that clears the flag.
 */
using System;
using IxneLio.Interfaces;
using Xamarin.Forms;
using System.Threading.Tasks;


namespace IxneLio.Pages
{
	public class CustomTabbedPage : TabbedPage
	{
		public bool FixedMode { get; set; }

		public BarThemeTypes BarTheme { get; set; }

		public void RaiseCurrentPageChanged()
		{
			this.OnCurrentPageChanged();
		}

		public enum BarThemeTypes
		{
			Light,
			DarkWithAlpha,
			DarkWithoutAlpha
		}

		bool toClose = false;

		protected override bool OnBackButtonPressed()
		{
			if(this.toClose)
				return false;

			// The reset's delay yields before clearing, so the flag set next stays true for two
			// seconds.
			this.resetClose();
			this.toClose = true;
			DependencyService.Get<IToastCustom>().ToastCustom("Premi ancora per chiudere");
			return true;
		}

		async void resetClose()
		{
			await Task.Delay(2000);
			this.toClose = false;
		}

	}
}
