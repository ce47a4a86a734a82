/*
 * Builds a black, scrollable settings panel for review flashcards. It has a header row with a
 * label and info button above each of two pickers, then a checkbox. Each control starts from the
 * current value in FCSettings.Review and writes its new value back there as soon as it changes.
 * The parent page is passed on to the info buttons and the checkbox.
 */
using TorlaDex.UI.CustomControls;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorlaDex.UI.Flashcards.Config
{
    // Vocab list settings - any additional ones besides the few ones in the FCSettings
    public class FCSettingsReviewView:ContentView
    {
        PELMETRAContentPage ParentPage;

        public FCSettingsReviewView(PELMETRAContentPage parentPage)
        {
            ParentPage = parentPage;
            BackgroundColor = Color.Black;
            StackLayout sl = new StackLayout();
            
            // The star column stretches the label, and the auto column fits the info button placed
            // at column 1.
            var itemsToShowGrid = PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Star, GridLength.Auto });
            itemsToShowGrid.AddChild(new PELMETRASettingsLabel("Items to show:") { TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
            itemsToShowGrid.AddChild(new PELMETRAInfoButton("Info", "Which items are shown in your vocab list can be configured via the vocab settings (under general settings).", ParentPage), 1);
            sl.AddChild(itemsToShowGrid);

            Picker pItemsToShow = new Picker();
            var ttsOptions = new List<string>();
            // Option order must match the ShowItemsMode values, because the index is cast to and
            // from that enum; "Show all known items" is index 0.
            ttsOptions.Add("Show all known items"); ttsOptions.Add("Show only starred words");
            pItemsToShow.ItemsSource = ttsOptions;
            pItemsToShow.SelectedIndex = (int)FCSettings.Review.ItemsToShow;
            pItemsToShow.SelectedIndexChanged += (o, e) =>
            {
                FCSettings.Review.ItemsToShow = (FCSettings.ShowItemsMode)pItemsToShow.SelectedIndex;
            };
            itemsToShowGrid.AddChild(pItemsToShow, 1);
            sl.AddChild(pItemsToShow);

            // Choose at what point to start with known ones
            Grid columnsGrid = PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Star, GridLength.Auto });
            columnsGrid.AddChild(new PELMETRASettingsLabel("Don't show words at or below") { TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
            columnsGrid.AddChild(new PELMETRAInfoButton("Info", "To avoid wasting time repeating items you already know very well, you can exclude all words and characters at or below a certain HSK level here.", ParentPage), 1);
            sl.AddChild(columnsGrid);

            Picker pDontShow = new Picker();
            var dontShowOptions = new List<string>();
            dontShowOptions.Add("Show all");
            // Index 0 means no level is excluded, and index n is HSK level n, so picking "HSK
            // Level 3" stores 3.
            for (int i = 1; i <= 6; i++)
                dontShowOptions.Add($"HSK Level {i}");
            pDontShow.ItemsSource = dontShowOptions;
            // The stored level doubles as the picker index, so it is expected to lie between 0 and
            // 6.
            pDontShow.SelectedIndex = FCSettings.Review.DontShowAtOrBelowHSK;
            pDontShow.SelectedIndexChanged += (o, e) =>
            {
                FCSettings.Review.DontShowAtOrBelowHSK = pDontShow.SelectedIndex;
            };
            sl.AddChild(pDontShow);

            // Sep checkbox to choose if characters should be shown individually
            sl.AddChild(new PELMETRACheckBox("Show all characters individually", "Select this to learn all characters individually, even if you learned them only as part of a word. (Good for more in-depth study, but will significantly increase your flashcard-load.)", FCSettings.Review.ShowHanzi, ParentPage, val => FCSettings.Review.ShowHanzi = val));
            
            // The ScrollView lets the stacked rows scroll when they are taller than the screen.
            Content = new ScrollView { Content = sl };
        }

    }
}
