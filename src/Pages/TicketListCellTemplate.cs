/*
 * Builds in code the list cell for one ticket: a 190-high RelativeLayout holding a ticket-shaped
 * background of stretched image slices, chosen per platform, with a content stack on top whose
 * labels and images are bound to properties of the cell's data item. LoadDataTemplate assembles
 * the view tree from back to front and wraps it in a ViewCell. FillParent stretches views to their
 * parent's size, and ResourceImage turns embedded resource names into image sources. No state is
 * kept between calls, so each call returns a new, independent cell.
 */
using FFImageLoading.Forms;
using IxneLio.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages
{
    public partial class TicketList : ContentPage
    {
        private sealed partial class TicketCellTemplate
        {
            /// <summary>
            /// Each call builds a fresh view tree, so cells never share controls. Bindings are only
            /// declared here and resolve against whatever BindingContext the list later gives the
            /// returned ViewCell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Children are drawn in the order they are added: the background goes in first, so
                // the content stack added last is drawn over it.
                var cellLayout = new RelativeLayout
                {
                    HeightRequest = 190,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // Ticket background artwork, built per platform
                var iosBackground = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 190,
                    Spacing = 0,
                    Padding = new Thickness(0, 0, 10, 0)
                };
                // The background is meant to cover the whole cell area rather than take its
                // natural size.
                FillParent(iosBackground);
                // The start, center and end slices form one ticket shape. Only the center slice
                // expands, so the two ends keep their own widths while the center takes whatever
                // width is left.
                iosBackground.Children.Add(new Image
                {
                    Source = ResourceImage("IxneLio.Assets.images.ticket_start.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.Fill
                });
                iosBackground.Children.Add(new Image
                {
                    Source = ResourceImage("IxneLio.Assets.images.ticket_center.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });
                iosBackground.Children.Add(new Image
                {
                    Source = ResourceImage("IxneLio.Assets.images.ticket_end.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.Fill
                });

                // On Android the start slice is left out, and the end slice uses AspectFill
                // instead of Fill, so it keeps its proportions and may be cropped.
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
                    Source = ResourceImage("IxneLio.Assets.images.ticket_center.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });
                androidBackground.Children.Add(new Image
                {
                    Source = ResourceImage("IxneLio.Assets.images.ticket_end.png"),
                    HeightRequest = 190,
                    Aspect = Aspect.AspectFill
                });

                // The cast to View picks the layout for the platform the app is running on, so
                // only one of the two backgrounds built above ends up in the cell.
                var background = new OnPlatform<View>
                {
                    iOS = iosBackground,
                    Android = androidBackground
                };
                cellLayout.Children.Add((View)background);

                // Ticket content
                var contentLayout = new StackLayout
                {
                    Padding = new Thickness(6, 0, 20, 20),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 190,
                    Spacing = 0
                };
                // The transparent content stack sits over the background at the same size. Its
                // right padding of 20 exceeds the background's 10, which keeps text away from the
                // ticket's end slice.
                FillParent(contentLayout);

                // Layout of the 190 height: this row takes 135, and the content stack's bottom
                // padding takes 20, leaving about 35 for the address row at the bottom.
                var detailsRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 135,
                    Margin = new Thickness(0)
                };

                // The fixed width of 94 keeps the divider and text column aligned from cell to
                // cell, even when the event image is hidden.
                var imageColumn = new StackLayout
                {
                    WidthRequest = 94,
                    VerticalOptions = LayoutOptions.Center
                };

                var eventImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 94,
                    Margin = new Thickness(0)
                };
                // When the item has no image, only the price is shown in this column.
                eventImage.SetBinding(VisualElement.IsVisibleProperty, "HasImage");
                eventImage.SetBinding(CachedImage.SourceProperty, "MediaUrl");
                imageColumn.Children.Add(eventImage);

                var priceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 16,
                    TextColor = Color.FromHex("#666666")
                };
                priceLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoMedium");
                // The custom format applies the current culture's separators. For example, 1234.5
                // shows as "€1,234.50" in an English culture and as "€1.234,50" in a culture that
                // uses a comma for decimals.
                priceLabel.SetBinding(Label.TextProperty, "TotalPrice", stringFormat: "{0:€#,##0.00}");
                imageColumn.Children.Add(priceLabel);

                detailsRow.Children.Add(imageColumn);

                // This one-unit-wide, 100-high box serves as a vertical divider between the
                // image/price column and the text column.
                detailsRow.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromHex("#CCCCCC"),
                    HeightRequest = 100,
                    WidthRequest = 1,
                    Margin = new Thickness(6, 0, 6, 0),
                    VerticalOptions = LayoutOptions.Center
                });

                // FillAndExpand lets the text column take the row width left over after the fixed
                // image column, the divider and the status icon.
                var textColumn = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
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
                textColumn.Children.Add(eventNameLabel);

                var locationLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.FromHex("#666666"),
                    Margin = new Thickness(0)
                };
                locationLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoRegular");
                locationLabel.SetBinding(Label.TextProperty, "Location");
                textColumn.Children.Add(locationLabel);

                var dateLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.FromHex("#999999"),
                    Margin = new Thickness(0),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // WordWrap lets a long date and time run onto more lines, while the address
                // further down is cut to a single line.
                dateLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoItalic");
                dateLabel.SetBinding(Label.TextProperty, "DateAndTime");
                textColumn.Children.Add(dateLabel);

                var ticketTypeLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.FromHex("#666666"),
                    Margin = new Thickness(0)
                };
                ticketTypeLabel.SetDynamicResource(VisualElement.StyleProperty, "robotoMedium");
                ticketTypeLabel.SetBinding(Label.TextProperty, "TicketTypeDescription");
                textColumn.Children.Add(ticketTypeLabel);

                detailsRow.Children.Add(textColumn);

                // This icon is pinned to the top-right corner of the details row and shows the
                // image bound from the item's StatusIcon.
                var statusIcon = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                statusIcon.SetBinding(CachedImage.SourceProperty, "StatusIcon");
                statusIcon.SetDynamicResource(VisualElement.StyleProperty, "icon");
                FillParent(statusIcon);
                detailsRow.Children.Add(statusIcon);

                contentLayout.Children.Add(detailsRow);

                // EndAndExpand claims the content stack's spare height and places this row at its
                // bottom, below the details row.
                var addressRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.Start
                };
                FillParent(addressRow);

                var pinIcon = new CachedImage
                {
                    Source = ResourceImage("IxneLio.Assets.images.iconPinGray.png"),
                    Margin = new Thickness(5, 0, 10, 0)
                };
                pinIcon.SetDynamicResource(VisualElement.StyleProperty, "icon");
                addressRow.Children.Add(pinIcon);

                // TailTruncation keeps a long address on one line and ends it with an ellipsis.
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
                addressRow.Children.Add(addressLabel);

                contentLayout.Children.Add(addressRow);

                cellLayout.Children.Add(contentLayout);

                return new ViewCell { View = cellLayout };
            }

            /// <summary>
            /// Width and height are set as constraints that are recomputed from the parent's
            /// current size whenever a RelativeLayout lays out its children.
            /// </summary>
            private static void FillParent(View view)
            {
                RelativeLayout.SetWidthConstraint(view, Constraint.RelativeToParent(parent => parent.Width));
                RelativeLayout.SetHeightConstraint(view, Constraint.RelativeToParent(parent => parent.Height));
            }

            /// <summary>
            /// Uses the markup extension directly in code, passing no service provider. The cast
            /// throws InvalidCastException if ProvideValue returns something that is not an
            /// ImageSource.
            /// </summary>
            private static ImageSource ResourceImage(string source)
            {
                var extension = new ImageResourceExtension { Source = source };
                return (ImageSource)extension.ProvideValue(null);
            }
        }
    }
}
