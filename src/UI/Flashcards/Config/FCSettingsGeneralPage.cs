/*
 * Builds the general flashcard settings panel: each control starts from the current FCSettings
 * value and writes changes straight back to FCSettings as the user edits, so there is no separate
 * save step. The panel is a ContentView rather than a page, so alerts and info pop-ups go through
 * the PELMETRAContentPage passed to the constructor. The two buttons at the end ask for
 * confirmation and then clear stored flashcard data through FlashcardItemsCollection.
 */
using System;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.Flashcards.Config
{
    public class FCSettingsGeneralPage : ContentView
    {
        private Entry txtSessionLength = new Entry {Keyboard=Keyboard.Numeric, WidthRequest = 50};
        private Entry txtKnownTreshold = new Entry { Keyboard=Keyboard.Numeric, WidthRequest = 50};
        private Picker pMode = new Picker();
        /// <summary>
        /// Host page used to show info pop-ups and confirmation alerts, since DisplayAlert is a
        /// Page method and this view cannot call it itself.
        /// </summary>
        private PELMETRAContentPage ParentPage;

        public FCSettingsGeneralPage(PELMETRAContentPage parentPage)
        {
            ParentPage = parentPage;
            BackgroundColor = Color.Black;
            var container = new StackLayout();

            var r1 = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Star, GridLength.Auto, PELMETRAGridLength.Auto, GridLength.Auto);
            r1.AddChild(new PELMETRASettingsLabel() { Text = "Session length: ", TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
            r1.AddChild(txtSessionLength, 1);
            r1.AddChild(new PELMETRASettingsLabel() { Text = "flashcards", TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 2);
            r1.AddChild(new PELMETRAInfoButton("Info", "Number of flashcards to do in one session. We'll show you a results page after you finished a session. You can always exit a session early with the exit button (shows you a review) or the back button (no review page, but progress is always saved).", ParentPage), 3);
            // Text is filled in before the handler is attached, so loading the stored value does
            // not write it straight back to FCSettings.
            txtSessionLength.Text = FCSettings.SessionLength.ToString();
            txtSessionLength.TextChanged += TxtSessionLength_TextChanged;
            container.Children.Add(r1);


            var r2 = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Star, GridLength.Auto, PELMETRAGridLength.Auto, GridLength.Auto);
            r2.AddChild(new PELMETRASettingsLabel() { Text = "Set item as known after ", TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
            r2.AddChild(txtKnownTreshold, 1);
            r2.AddChild(new PELMETRASettingsLabel() { Text = "correct answers", TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 2);
            r2.AddChild(new PELMETRAInfoButton("Info", "We'll add the item to your known list after this number of correct answers in a row. We recommend numbers between 4 and 8 here, depending on your learning speed.", ParentPage), 3);
            txtKnownTreshold.Text = FCSettings.KnownTreshold.ToString();
            txtKnownTreshold.TextChanged += TxtKnownTreshold_TextChanged;
            container.Children.Add(r2);

            var r3 = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Auto, GridLength.Star);
            r3.Children.Add(new PELMETRASettingsLabel() { Text = "Mode", VerticalOptions = LayoutOptions.Center });
            pMode.Items.Add("Multiple Choice");
            pMode.Items.Add("Test from word");
            pMode.Items.Add("Study");
            // The enum value is used directly as the picker index, so the order of the three items
            // added above must match the order of FCSettings.FlashcardsType.
            pMode.SelectedIndex = (int)FCSettings.FCType;
            // Subscribed after SelectedIndex is set, so the initial selection does not fire the
            // handler.
            pMode.SelectedIndexChanged += PMode_SelectedIndexChanged;
            r3.AddChildInCol(pMode, 1);
            container.Children.Add(r3);

            var r4 = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
            r4.AddChild(new PELMETRASettingsLabel("Add a new item") { TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
            r4.AddChild(new PELMETRAInfoButton("Info", "Increase this number if you're feeling overwhelmed with too many new items; reduce it if you feel there's too much repetition.\r\nItems are added in the order in which they occur in the text. In review mode, characters or components that are part of your known words may be added as new items (depending on your settings).", ParentPage), 1);
            container.AddChild(r4);

            var pAddAfter = new Picker();
            var pickerSource = new System.Collections.Generic.List<string>();
            // Produces nine entries for 2 through 10 correct answers, so picker index 0 means 2
            // and index 8 means 10.
            for (int i=2;i<=10;++i)
            {
                pickerSource.Add(string.Format("after {0} correct answers in a row", i));
            }
            pAddAfter.ItemsSource = pickerSource;
            // Maps the stored count to the picker index by subtracting 2; for example, a stored 5
            // selects index 3, "after 5 correct answers in a row".
            pAddAfter.SelectedIndex = FCSettings.AddNewAfterNCorrectAnswers - 2;
            // Adds the 2 back to reverse the mapping above; choosing index 0 stores 2.
            pAddAfter.SelectedIndexChanged += (o, e) => FCSettings.AddNewAfterNCorrectAnswers = pAddAfter.SelectedIndex + 2;

            container.AddChild(pAddAfter);

            // The lambda runs on each toggle and saves the new checkbox value to
            // FCSettings.PlayAudio.
            var chkPlayAudio = new PELMETRACheckBox("Play audio when showing the solution", "", FCSettings.PlayAudio, ParentPage, val => FCSettings.PlayAudio = val);
            container.AddChild(chkPlayAudio);

            var btnReset = new PELMETRAButton("Reset Flashcards", false) { Large = true };
            btnReset.SetMargin(-1, 10, -1, -1);
            btnReset.Clicked += BtnReset_Clicked;
            container.AddChild(btnReset);

            var btnClearBlocked = new PELMETRAButton("Clear blocked words", false) { Large = true };
            btnClearBlocked.Clicked += BtnClearBlockedWords_Clicked;
            container.AddChild(btnClearBlocked);

            Content = new ScrollView { Content = container };
        }

        private void PMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Casts the picker index back to the enum, relying on the same item order as the
            // initial selection.
            FCSettings.FCType = (FCSettings.FlashcardsType)pMode.SelectedIndex;
        }

        private void TxtKnownTreshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            // Saves only when the whole text parses as an integer. "12" stores 12, while empty
            // text or "1a" leaves the stored value unchanged, so a partly typed entry never
            // overwrites it.
            if (!string.IsNullOrWhiteSpace(txtKnownTreshold.Text) && int.TryParse(txtKnownTreshold.Text, out value))
                FCSettings.KnownTreshold = value;
        }

        private void TxtSessionLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            // Same parse-or-ignore rule as the threshold box; a cleared box keeps the previous
            // session length.
            if (!string.IsNullOrWhiteSpace(txtSessionLength.Text) && int.TryParse(txtSessionLength.Text, out value))
                FCSettings.SessionLength = value;
        }


        private async void BtnClearBlockedWords_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true only for the "OK" button; "Cancel" leaves the data
            // untouched.
            if (await ParentPage.DisplayAlert("Sure?", "This will clear all your blocked words (they will be added back to your study list when they occur in studied texts).", "OK", "Cancel"))
            {
                await FlashcardItemsCollection.DeleteBlocked();
                // The toast is shown only after the delete has been awaited, so it appears once
                // the work has finished.
                PELMETRAToast.Show("Blocked words cleared", IOSToastType.Short);
            }
        }

        private async void BtnReset_Clicked(object sender, EventArgs e)
        {
            if (await ParentPage.DisplayAlert("Sure?", "This will reset all your flashcard data (your known and starred words will not be affected by this). Are you sure you want to do this?", "OK", "Cancel"))
            {
                // Awaits the drop of the flashcard table before confirming, following the same
                // confirm, act, then toast order as clearing blocked words.
                await FlashcardItemsCollection.DropTable();
                PELMETRAToast.Show("Flashcard data reset", IOSToastType.Short);
            }
        }
    }
}
