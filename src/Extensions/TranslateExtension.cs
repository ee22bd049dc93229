/*
 * Resolves a XAML Text key to its localized string for AppResources.Culture; an unknown key gives
 * null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxneLio.Resx;

namespace IxneLio.Extensions
{
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			return AppResources.ResourceManager.GetString(Text, AppResources.Culture);
		}
	}
}
