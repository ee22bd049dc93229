/*
 * Builds the ticket list page's whole visual tree in code, with no XAML. Four named styles are
 * registered first. Then a header with a centred logo, a two-column tab strip, two ListViews and a
 * translucent overlay holding an activity indicator are stacked inside an AbsoluteLayout root.
 * Taps on the tab areas go to OnTappedValidi and OnTappedScaduti, and pull-to-refresh on either
 * list goes to OnRefresh, so those handlers must exist elsewhere in the partial class. The lists
 * bind their items to TicketItems and TicketItemsExpired on whatever BindingContext the page
 * receives.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using IxneLio.Models;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using IxneLio.Extensions;
using FFImageLoading.Forms;
using Xamarin.Forms.Internals;
namespace IxneLio.Pages
{
	public partial class TicketList : ContentPage
	{
		/// <summary>
		/// These fields are null until InitializeComponent has run; they keep the tab labels,
		/// underline bars, lists and overlay reachable from the rest of the class.
		/// </summary>
		private StackLayout container;
		private Label labelValidi;
		private StackLayout tabValidi;
		private Label labelScaduti;
		private StackLayout tabScaduti;
		private ListView listView;
		private ListView listViewExpired;
		private AbsoluteLayout activityIndicatorContainer;
		private ActivityIndicator activityIndicator;

		private void InitializeComponent ()
		{
			var resources = new ResourceDictionary ();

			// The selected and deselected label styles set the same seven properties and differ
			// only in TextColor.
			var tabLabelSelected = new Style (typeof (Label));
			tabLabelSelected.Setters.Add (new Setter { Property = Label.FontFamilyProperty, Value = "fonts/Roboto-Medium.ttf#Roboto-Medium" });
			tabLabelSelected.Setters.Add (new Setter { Property = Label.FontSizeProperty, Value = 14d });
			tabLabelSelected.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = Color.FromHex ("#f07e26") });
			tabLabelSelected.Setters.Add (new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
			tabLabelSelected.Setters.Add (new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
			tabLabelSelected.Setters.Add (new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
			tabLabelSelected.Setters.Add (new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			resources.Add ("tabLabelSelected", tabLabelSelected);

			var tabLabelDeselected = new Style (typeof (Label));
			tabLabelDeselected.Setters.Add (new Setter { Property = Label.FontFamilyProperty, Value = "fonts/Roboto-Medium.ttf#Roboto-Medium" });
			tabLabelDeselected.Setters.Add (new Setter { Property = Label.FontSizeProperty, Value = 14d });
			// The colour is ARGB, so this is white with alpha 0xB3, about 70% opacity, which dims
			// the inactive tab label.
			tabLabelDeselected.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = Color.FromHex ("#B3FFFFFF") });
			tabLabelDeselected.Setters.Add (new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
			tabLabelDeselected.Setters.Add (new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
			tabLabelDeselected.Setters.Add (new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
			tabLabelDeselected.Setters.Add (new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			resources.Add ("tabLabelDeselected", tabLabelDeselected);

			// Each tab's bar acts as an underline: 3 units tall, inset 30 on each side and pushed
			// to the bottom of its grid cell by EndAndExpand. The two bar styles differ only in
			// background colour, and the deselected colour matches the tab strip.
			var tabSelected = new Style (typeof (StackLayout));
			tabSelected.Setters.Add (new Setter { Property = VisualElement.HeightRequestProperty, Value = 3d });
			tabSelected.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#f07e26") });
			tabSelected.Setters.Add (new Setter { Property = View.MarginProperty, Value = new Thickness (30, 0, 30, 0) });
			tabSelected.Setters.Add (new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.EndAndExpand });
			resources.Add ("tabSelected", tabSelected);

			var tabDeselected = new Style (typeof (StackLayout));
			tabDeselected.Setters.Add (new Setter { Property = VisualElement.HeightRequestProperty, Value = 3d });
			tabDeselected.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#394c60") });
			tabDeselected.Setters.Add (new Setter { Property = View.MarginProperty, Value = new Thickness (30, 0, 30, 0) });
			tabDeselected.Setters.Add (new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.EndAndExpand });
			resources.Add ("tabDeselected", tabDeselected);

			// The labels and bars below read their styles from the local dictionary directly, so
			// they do not depend on this assignment.
			Resources = resources;
			NavigationPage.SetHasNavigationBar (this, false);
			BackgroundColor = Color.FromHex ("#D7D7D7");

			var root = new AbsoluteLayout ();

			container = new StackLayout ();
			// With All flags, the bounds (0, 0, 1, 1) are proportions of the root, so the
			// container fills the whole page.
			AbsoluteLayout.SetLayoutFlags (container, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (container, new Rectangle (0, 0, 1, 1));

			// The page hides the navigation bar above and draws this header itself. On iOS it gets
			// 15 units of top padding inside its 56-unit height; on Android it gets none.
			var header = new AbsoluteLayout {
				BackgroundColor = Color.FromHex ("#394c60"),
				HeightRequest = 56,
				Padding = new OnPlatform<Thickness> {
					iOS = new Thickness (0, 15, 0, 0),
					Android = new Thickness (0)
				}
			};
			var logo = new CachedImage {
				Source = (ImageSource)new ImageResourceExtension { Source = "IxneLio.Assets.images.iconIxnelio.png" }.ProvideValue (null),
				HeightRequest = 38,
				HorizontalOptions = LayoutOptions.Center
			};
			// PositionProportional with (0.5, 0.5) centres the logo in the header, and AutoSize
			// keeps its natural size.
			AbsoluteLayout.SetLayoutFlags (logo, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds (logo, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			header.Children.Add (logo);
			container.Children.Add (header);

			var tabs = new Grid {
				BackgroundColor = Color.FromHex ("#394c60"),
				ColumnSpacing = 0,
				HeightRequest = 48
			};
			tabs.RowDefinitions.Add (new RowDefinition { Height = new GridLength (48) });
			// Both columns use the same star weight, so each tab gets half the width. Only the
			// equal ratio matters, not the value 5.
			tabs.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5, GridUnitType.Star) });
			tabs.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5, GridUnitType.Star) });

			var validiArea = new StackLayout {
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Fill
			};
			Grid.SetRow (validiArea, 0);
			Grid.SetColumn (validiArea, 0);
			var validiTap = new TapGestureRecognizer ();
			validiTap.Tapped += OnTappedValidi;
			validiArea.GestureRecognizers.Add (validiTap);
			labelValidi = new Label {
				Style = (Style)resources ["tabLabelSelected"],
				Text = (string)new TranslateExtension { Text = "validi" }.ProvideValue (null)
			};
			validiArea.Children.Add (labelValidi);
			tabs.Children.Add (validiArea);

			tabValidi = new StackLayout {
				Style = (Style)resources ["tabSelected"]
			};
			// The bar shares cell (0, 0) with the tap area. Because it is added later, it is drawn
			// on top at the bottom of that cell.
			Grid.SetRow (tabValidi, 0);
			Grid.SetColumn (tabValidi, 0);
			tabs.Children.Add (tabValidi);

			var scadutiArea = new StackLayout {
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Fill
			};
			Grid.SetRow (scadutiArea, 0);
			Grid.SetColumn (scadutiArea, 1);
			var scadutiTap = new TapGestureRecognizer ();
			scadutiTap.Tapped += OnTappedScaduti;
			scadutiArea.GestureRecognizers.Add (scadutiTap);
			labelScaduti = new Label {
				Style = (Style)resources ["tabLabelDeselected"],
				Text = (string)new TranslateExtension { Text = "scaduti" }.ProvideValue (null)
			};
			scadutiArea.Children.Add (labelScaduti);
			tabs.Children.Add (scadutiArea);

			tabScaduti = new StackLayout {
				Style = (Style)resources ["tabDeselected"]
			};
			Grid.SetRow (tabScaduti, 0);
			Grid.SetColumn (tabScaduti, 1);
			tabs.Children.Add (tabScaduti);
			container.Children.Add (tabs);

			// Rows have a fixed height of 190 rather than sizing to their content.
			listView = new ListView {
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowHeight = 190,
				IsPullToRefreshEnabled = true,
				SeparatorVisibility = SeparatorVisibility.None
			};
			listView.SetBinding (ListView.ItemsSourceProperty, "TicketItems");
			// Both lists share this one refresh handler, so it must cope with being raised by
			// either list.
			listView.Refreshing += OnRefresh;
			listView.ItemTapped += listView_ItemTapped;
			// Each list builds its cells from its own TicketCellTemplate instance.
			listView.ItemTemplate = new DataTemplate (new TicketCellTemplate ().LoadDataTemplate);
			container.Children.Add (listView);

			// The expired list starts hidden, which matches the initial tab styles that mark the
			// first tab as selected.
			listViewExpired = new ListView {
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowHeight = 190,
				BackgroundColor = Color.FromHex ("#D7D7D7"),
				IsPullToRefreshEnabled = true,
				SeparatorVisibility = SeparatorVisibility.None,
				IsVisible = false
			};
			listViewExpired.SetBinding (ListView.ItemsSourceProperty, "TicketItemsExpired");
			listViewExpired.Refreshing += OnRefresh;
			listViewExpired.ItemTapped += listViewExpired_ItemTapped;
			listViewExpired.ItemTemplate = new DataTemplate (new TicketCellTemplate ().LoadDataTemplate);
			container.Children.Add (listViewExpired);
			root.Children.Add (container);

			activityIndicatorContainer = new AbsoluteLayout {
				BackgroundColor = new Color (0.6, 0.6, 0.6, 0.6),
				IsVisible = false
			};
			// Only size is proportional here, so the (1, 1) size fills the root while (0, 0) is an
			// absolute position.
			AbsoluteLayout.SetLayoutFlags (activityIndicatorContainer, AbsoluteLayoutFlags.SizeProportional);
			AbsoluteLayout.SetLayoutBounds (activityIndicatorContainer, new Rectangle (0, 0, 1, 1));

			activityIndicator = new ActivityIndicator {
				Color = Color.White,
				IsRunning = false,
				IsVisible = false
			};
			AbsoluteLayout.SetLayoutFlags (activityIndicator, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds (activityIndicator, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			activityIndicatorContainer.Children.Add (activityIndicator);
			// The overlay is added after the container, so it draws above the lists and can cover
			// them.
			root.Children.Add (activityIndicatorContainer);

			// The tree becomes the page content only after every element and handler has been
			// wired.
			Content = root;
		}
	}
}
