/*
 * Builds one list row for a configured feed: a remove icon in an auto-width column beside a title
 * and a URL stacked in the star column, all bound to the row's FeedConfigViewModel. Tapping the
 * icon calls the static OnRemove handler, so the owning page must set it before any tap.
 */
using System;

using Xamarin.Forms;
using TorlaDex.UI.CustomControls;
using FFImageLoading.Forms;

namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
	public class CustomCellFeedConfig : ViewCell
	{
		/// <summary>
		/// Shared by every cell. It receives the tapped row's BindingContext cast to
		/// FeedConfigViewModel, or null if the context is another type.
		/// </summary>
		public static Action<FeedConfigViewModel> OnRemove { get; set; } 

		CachedImage imgRemove = new CachedImage();
		PELMETRAWhiteLabel lblTitle = new PELMETRAWhiteLabel { FontAttributes = FontAttributes.Bold };
		PELMETRAWhiteLabel lblInfo = new PELMETRAWhiteLabel();

		public CustomCellFeedConfig()
		{
			try
			{
				var grid = PELMETRAGrid.GetColumnsGrid(new[] { GridLength.Auto, GridLength.Star });
				grid.RowSpacing = 0;

				grid.VerticalOptions = LayoutOptions.CenterAndExpand;
				grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

				grid.Padding = new Thickness(0, 3);

				var tgr = new TapGestureRecognizer
				{
					Command = new Command(() => OnRemove((BindingContext as FeedConfigViewModel)))
				};
				imgRemove.GestureRecognizers.Add(tgr);
				imgRemove.Source = "remove.png";

				lblTitle.SetBinding(Label.TextProperty, "Title");
				lblInfo.SetBinding(Label.TextProperty, "URL");

				grid.Children.Add(new PELMETRALvIcon(imgRemove), 0, 0);

				var stLabels = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
				stLabels.Children.Add(lblTitle);
				stLabels.Children.Add(lblInfo);


				grid.Children.Add(stLabels, 1, 0);


				View = grid;
			}
			catch(Exception ex)
			{
				// If building fails, View stays unset and the row shows nothing.
				Logger.LogException(ex, Logger.LogType.Error, ".ctor");
			}
		}
	}
}
