/*
 * Builds one list row for a feed item: a bold title and info text side by side, and a web icon
 * that opens the item's link when tapped. Every shown value comes from a binding to a property of
 * the row's binding context. The link text is held in a hidden label so that the tap handler can
 * read it.
 */
using Xamarin.Forms;
using TorlaDex.UI.CustomControls;
using FFImageLoading.Forms;
using System;

namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
    public class CustomCellFeed : ViewCell
    {
        PELMETRALabel lblTitle = new PELMETRALabel() { FontAttributes = FontAttributes.Bold };
        PELMETRALabel lblInfo = new PELMETRALabel();
        PELMETRALabel lblLink = new PELMETRALabel() { IsVisible = false };

        /// <summary>
        /// The icon image is chosen from the dark mode setting each time a cell is created.
        /// </summary>
        CachedImage imgLink = new CachedImage
        {
            Source = Settings.DarkMode ? "webwhite.png" : "web.png",
            Margin = new Thickness(0, 0, 5, 0),
            HeightRequest = 24,
            WidthRequest = 24
        };

        protected TapGestureRecognizer tgr { get; set; } = new TapGestureRecognizer();
        public CustomCellFeed()
        {
            try
            {
                // Three columns: the text goes in the stretching middle one and the icon in the
                // right one, while nothing is placed in the first.
                Grid grid = CustomControls.PELMETRAGrid.GetColumnsGrid(new[] { GridLength.Auto, GridLength.Star, GridLength.Auto });
                grid.RowSpacing = 0;

                grid.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                grid.Padding = new Thickness(0, 3);
                lblTitle.SetBinding(Label.TextProperty, "Title");
                lblInfo.SetBinding(Label.TextProperty, "InfoText");
                lblLink.SetBinding(Label.TextProperty, "Link");
                // The icon is hidden for items whose HasLink is false, so there is nothing to tap.
                imgLink.SetBinding(VisualElement.IsVisibleProperty, "HasLink");

                StackLayout textLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

                textLayout.Children.Add(lblTitle);
                textLayout.Children.Add(lblInfo);

                grid.Children.Add(textLayout, 1, 0);
                imgLink.SetTapRecognizer(() =>
                {
                    try
                    {
                        // A link that is null or not an absolute URI makes the Uri constructor
                        // throw, and that ends in the toast below.
                        Device.OpenUri(new Uri(lblLink.Text));
                    }
                    catch (Exception)
                    {
                        PELMETRAToast.Show($"Couldn't open link {lblLink.Text}", suppressDefaultSpeech: true);
                    }
                });

                grid.Children.Add(imgLink, 2, 0);
                grid.Children.Add(lblLink, 2, 0);

                View = grid;
            }
            catch (Exception ex)
            {
                // On failure the error is logged, and View stays unset for this cell.
                Logger.LogException(ex, Logger.LogType.Error, ".ctor");
            }
        }
    }
}
