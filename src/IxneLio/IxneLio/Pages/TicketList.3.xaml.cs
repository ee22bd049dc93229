using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxneLio.Core;
using IxneLio.Extensions;

namespace IxneLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketList : ContentPage
    {
        public CommandModel TickListItemCommand
        {
            private set;
            get;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var tickListFragment = e.Item as TickListFragment;

            if (tickListFragment == null)
                return;
            else
            {
                ((ListView)sender).SelectedItem = null;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (TickListItemCommand == null)
                {                    
                    Navigation.PushAsync(new TicketDetails(tickListFragment));
                }
                else
                {
                    TickListItemCommand.InvokeCommand(tickListFragment);
                }

            });
        }
    }

        private sealed partial class TicketCellTemplate
        {
            internal object LoadDataTemplate()
            {
                var iosBackground = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 190,
                    Spacing = 0,
                    Padding = new Thickness(0, 0, 10, 0)
                };
                FillParent(iosBackground);
                iosBackground.Children.Add(new Image
                {
                    Source = LoadImage("IxneLio.Assets.images.ticket_start.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.Fill
                });
                iosBackground.Children.Add(new Image
                {
                    Source = LoadImage("IxneLio.Assets.images.ticket_center.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });
                iosBackground.Children.Add(new Image
                {
                    Source = LoadImage("IxneLio.Assets.images.ticket_end.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.Fill
                });

                var androidBackground = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 190,
                    Spacing = 0,
                    Padding = new Thickness(0, 0, 10, 0)
                };
                FillParent(androidBackground);
                androidBackground.Children.Add(new Image
                {
                    Source = LoadImage("IxneLio.Assets.images.ticket_center.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });
                androidBackground.Children.Add(new Image
                {
                    Source = LoadImage("IxneLio.Assets.images.ticket_end.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.AspectFill
                });

                View background = new OnPlatform<View>
                {
                    iOS = iosBackground,
                    Android = androidBackground
                };

                var mediaImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 94,
                    Margin = new Thickness(0)
                };
                mediaImage.SetBinding(VisualElement.IsVisibleProperty, "HasImage");
                mediaImage.SetBinding(CachedImage.SourceProperty, "MediaUrl");

                var priceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 16,
                    TextColor = Color.FromHex("#666666")
                };
                priceLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoMedium");
                priceLabel.SetBinding(Label.TextProperty, new Binding("TotalPrice", stringFormat: "{0:€#,##0.00}"));

                var mediaColumn = new StackLayout
                {
                    WidthRequest = 94,
                    VerticalOptions = LayoutOptions.Center
                };
                mediaColumn.Children.Add(mediaImage);
                mediaColumn.Children.Add(priceLabel);

                var separator = new BoxView
                {
                    BackgroundColor = Color.FromHex("#CCCCCC"),
                    HeightRequest = 100,
                    WidthRequest = 1,
                    Margin = new Thickness(6, 0, 6, 0),
                    VerticalOptions = LayoutOptions.Center
                };

                var eventNameLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.FromHex("#F07E26"),
                    Margin = new Thickness(0)
                };
                eventNameLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoMedium");
                eventNameLabel.SetBinding(Label.TextProperty, "EventName");

                var locationLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.FromHex("#666666"),
                    Margin = new Thickness(0)
                };
                locationLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoRegular");
                locationLabel.SetBinding(Label.TextProperty, "Location");

                var dateLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.FromHex("#999999"),
                    Margin = new Thickness(0),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                dateLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoItalic");
                dateLabel.SetBinding(Label.TextProperty, "DateAndTime");

                var ticketTypeLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.FromHex("#666666"),
                    Margin = new Thickness(0)
                };
                ticketTypeLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoMedium");
                ticketTypeLabel.SetBinding(Label.TextProperty, "TicketTypeDescription");

                var detailsColumn = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                detailsColumn.Children.Add(eventNameLabel);
                detailsColumn.Children.Add(locationLabel);
                detailsColumn.Children.Add(dateLabel);
                detailsColumn.Children.Add(ticketTypeLabel);

                var statusIcon = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                statusIcon.SetBinding(CachedImage.SourceProperty, "StatusIcon");
                statusIcon.SetDynamicResource(VisualElement.StyleProperty, "icon");
                FillParent(statusIcon);

                var ticketRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 135,
                    Margin = new Thickness(0)
                };
                ticketRow.Children.Add(mediaColumn);
                ticketRow.Children.Add(separator);
                ticketRow.Children.Add(detailsColumn);
                ticketRow.Children.Add(statusIcon);

                var pinIcon = new CachedImage
                {
                    Source = LoadImage("IxneLio.Assets.images.iconPinGray.png"),
                    Margin = new Thickness(5, 0, 10, 0)
                };
                pinIcon.SetDynamicResource(VisualElement.StyleProperty, "icon");

                var addressLabel = new Label
                {
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex("#666666"),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                addressLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoRegular");
                addressLabel.SetBinding(Label.TextProperty, "LocationAddress");

                var addressRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.Start
                };
                FillParent(addressRow);
                addressRow.Children.Add(pinIcon);
                addressRow.Children.Add(addressLabel);

                var content = new StackLayout
                {
                    Padding = new Thickness(6, 0, 20, 20),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 190,
                    Spacing = 0
                };
                FillParent(content);
                content.Children.Add(ticketRow);
                content.Children.Add(addressRow);

                var layout = new RelativeLayout
                {
                    HeightRequest = 190,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                layout.Children.Add(background);
                layout.Children.Add(content);

                return new ViewCell { View = layout };
            }

            private static ImageSource LoadImage(string resource)
            {
                return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = resource }).ProvideValue(null);
            }

            private static void FillParent(View view)
            {
                RelativeLayout.SetWidthConstraint(view, Constraint.RelativeToParent(parent => parent.Width));
                RelativeLayout.SetHeightConstraint(view, Constraint.RelativeToParent(parent => parent.Height));
            }
        }
    }
}
