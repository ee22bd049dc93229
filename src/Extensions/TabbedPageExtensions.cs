/*
 * Declares three attached properties that a page can carry for its tab: a tab colour and a badge
 * colour, both Transparent by default, and a badge count, 0 by default. The extension methods only
 * write them, so code that reads them must call GetValue with these properties.
 */
using Xamarin.Forms;

namespace IxneLio.Extensions
{
	public static class TabbedPageExtensions
	{
		public static readonly BindableProperty TabColorProperty = BindableProperty.CreateAttached("TabColor", typeof(Color), typeof(TabbedPageExtensions), Color.Transparent);
		public static readonly BindableProperty BadgeCountProperty = BindableProperty.CreateAttached("BadgeCount", typeof(int), typeof(TabbedPageExtensions), 0);
		public static readonly BindableProperty BadgeColorProperty = BindableProperty.CreateAttached("BadgeColor", typeof(Color), typeof(TabbedPageExtensions), Color.Transparent);

		public static void SetTabColor(this Page page, Color color)
		{
			page.SetValue(TabColorProperty, color);
		}

		public static void SetBadgeCount(this Page page, int badgeCount)
		{
			page.SetValue(BadgeCountProperty, badgeCount);
		}

		public static void SetBadgeColor(this Page page, Color color)
		{
			page.SetValue(BadgeColorProperty, color);
		}
	}
}
