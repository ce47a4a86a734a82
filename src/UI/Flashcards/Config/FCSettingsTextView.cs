/*
 * Builds the scrollable settings panel for text-mode flashcards, binding two pickers and two
 * checkboxes to the options in FCSettings.Text. Each control starts from the stored value and
 * saves any change at once.
 */
using System.Collections.Generic;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
namespace TorlaDex.UI.Flashcards.Config
{
	public class FCSettingsTextView : ContentView
	{
		/// <summary>
		/// Host page handed to the info buttons and the checkboxes.
		/// </summary>
		private PELMETRAContentPage ParentPage;

		public FCSettingsTextView(PELMETRAContentPage parentPage)
		{
			ParentPage = parentPage;
			BackgroundColor = Color.Black;

			var stack = new StackLayout();

			var grd = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
			grd.AddChild(new PELMETRASettingsLabel("Items to show:") { TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
			grd.AddChild(new PELMETRAInfoButton("Info", "We recommend regularly reviewing all your known items - but you can also use review to only practice all your starred words in all texts.", ParentPage), 1);
			stack.AddChild(grd);
			var pItemsToShow = new Picker();
			var itemsList = new List<string>();
			itemsList.Add("Show all items in vocab list");
			itemsList.Add("Show only starred words");
			pItemsToShow.ItemsSource = itemsList;
			// The enum value is used directly as the index, which works because ShowItemsMode's 0
			// and 1 line up with the two strings added above.
			pItemsToShow.SelectedIndex = (int)FCSettings.Text.ItemsToShow;
			pItemsToShow.SelectedIndexChanged += (o, e) =>
			{
				FCSettings.Text.ItemsToShow = (FCSettings.ShowItemsMode)pItemsToShow.SelectedIndex;
			};
			grd.AddChild(pItemsToShow, 1);
			stack.AddChild(pItemsToShow);

			grd = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
			grd.AddChild(new PELMETRASettingsLabel("Don't show items above") { TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
			grd.AddChild(new PELMETRAInfoButton("Info", "Trying to learn items way above your skill level is often a waste of time - so you can exclude them from being added to your flashcards here. (This won't matter if you're reading our HSK sentences, but when you're reading texts from other sources).", ParentPage), 1);
			stack.AddChild(grd);
			var pDontShow = new Picker();
			var hskList = new List<string>();
			hskList.Add("Show all");
			// Index 0 is "Show all" and index i is HSK Level i, so the selected index is the
			// cutoff itself: a stored 0 means no limit, and picking "HSK Level 3" saves 3.
			for (var i = 1; i <= 6; i++)
				hskList.Add($"HSK Level {i}");
			pDontShow.ItemsSource = hskList;
			pDontShow.SelectedIndex = FCSettings.Text.DontShowAboveHSK;
			pDontShow.SelectedIndexChanged += (o, e) =>
			{
				FCSettings.Text.DontShowAboveHSK = pDontShow.SelectedIndex;
			};
			stack.AddChild(pDontShow);

			// Its default in FCSettings.Text is true, so this box starts checked unless the stored
			// value has been turned off.
			stack.AddChild(new PELMETRACheckBox("Only add items up to current position", "We recommend learning new words in context while reading, and using the flashcards for review - but if you prefer the other way round, just turn this off.", FCSettings.Text.OnlyAddItemsUpToCurrPos, ParentPage, (val) =>
			{
				FCSettings.Text.OnlyAddItemsUpToCurrPos = val;
			}));

			// Review mode's ShowHanzi defaults to true, but this one defaults to false, so the box
			// starts unchecked until the user sets it.
			stack.AddChild(new PELMETRACheckBox("Show all characters individually", "Select this to learn all characters individually, even if you learned them only as part of a word. (Good for more in-depth study, but will significantly increase your flashcard-load.)", FCSettings.Text.ShowHanzi, ParentPage, (val) =>
			{
				FCSettings.Text.ShowHanzi = val;
			}));

			Content = new ScrollView() { Content = stack };
		}
	}
}
