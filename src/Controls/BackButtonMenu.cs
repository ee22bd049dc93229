/*
 * Builds a fixed-height header bar: a back arrow, a stack with the title over the subtitle, and an
 * icon image that stays hidden until an icon is given. Title, Subtitle and Icon are bindable
 * properties whose change callbacks write straight into the private labels and image, so a value
 * shows as soon as it is set or bound. A tap on the arrow raises BackButtonTapped with the menu as
 * sender.
 */
using System;
using Xamarin.Forms;

namespace IxneLio.Controls
{
	public class BackButtonMenu : ContentView
	{
		public static readonly BindableProperty TitleProperty =
			  BindableProperty.Create("Title", typeof(string), typeof(BackButtonMenu), default(string), propertyChanged: (b, o, n) => ((BackButtonMenu)b).titleLabel.Text = (string)n);

		public static readonly BindableProperty SubtitleProperty =
			  BindableProperty.Create("Subtitle", typeof(string), typeof(BackButtonMenu), default(string), propertyChanged: (b, o, n) => ((BackButtonMenu)b).subtitleLabel.Text = (string)n);

		public static readonly BindableProperty IconProperty =
			  BindableProperty.Create("Icon", typeof(string), typeof(BackButtonMenu), default(string), propertyChanged: OnIconChanged);

		/// <summary>
		/// Icon is read as a manifest resource name in this assembly, a dotted name like the
		/// arrow's below. IsVisible is set to true on every change, including a change back to
		/// null, so the image never hides again once shown.
		/// </summary>
		static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (BackButtonMenu)bindable;
			menu.iconImage.Source = ImageSource.FromResource((string)newValue, typeof(BackButtonMenu).Assembly);
			menu.iconImage.IsVisible = true;
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public string Subtitle
		{
			get { return (string)GetValue(SubtitleProperty); }
			set { SetValue(SubtitleProperty, value); }
		}

		public string Icon
		{
			get { return (string)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		public event EventHandler BackButtonTapped;

		/// <summary>
		/// These are created with the instance, before any bindable property can be set, so the
		/// change callbacks above always find them.
		/// </summary>
		readonly Label titleLabel = new Label { TextColor = Color.White, FontSize = 16 };
		readonly Label subtitleLabel = new Label { TextColor = Color.FromHex("#B3FFFFFF"), FontSize = 12 };
		readonly Image iconImage = new Image { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center, IsVisible = false };

		public BackButtonMenu()
		{
			var backImage = new Image
			{
				StyleId = "backButton",
				Source = ImageSource.FromResource("IxneLio.Assets.images.iconArrowLeft.png", typeof(BackButtonMenu).Assembly),
				WidthRequest = 24,
				HeightRequest = 24,
				VerticalOptions = LayoutOptions.Center
			};
			var tap = new TapGestureRecognizer();
			// Forwards the tap with this menu as sender, not the arrow image.
			tap.Tapped += (sender, e) => BackButtonTapped?.Invoke(this, e);
			backImage.GestureRecognizers.Add(tap);

			var titles = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
			titles.Children.Add(titleLabel);
			titles.Children.Add(subtitleLabel);

			// Children sit left to right as arrow, titles, icon; the titles stack is
			// FillAndExpand, so it takes the width between the two 24-pixel images.
			var header = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.FromHex("#394c60"), HeightRequest = 56, Padding = new Thickness(15, 0, 15, 0), Spacing = 15 };
			header.Children.Add(backImage);
			header.Children.Add(titles);
			header.Children.Add(iconImage);
			Content = header;
		}
	}
}
