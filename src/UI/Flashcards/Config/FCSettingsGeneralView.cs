/*
 * Builds a scrollable panel of general flashcard options and writes each change straight into
 * FCSettings as the user edits, with no separate save step. The entries and the picker are filled
 * from the current setting before their handlers are attached, so loading does not write anything
 * back. The two buttons ask for confirmation through the parent page, clear data via
 * FlashcardItemsCollection, and then show a toast.
 */
using System;
using System.Collections.Generic;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
namespace TorlaDex.UI.Flashcards.Config
{
	public class FCSettingsGeneralView : ContentView
	{
		private Entry txtSessionLength = new Entry() { Keyboard = Keyboard.Numeric, WidthRequest = 50 };
		private Entry txtKnownTreshold = new Entry() { Keyboard = Keyboard.Numeric, WidthRequest = 50 };
		/// <summary>
		/// The page passed in; it shows the confirmation alerts and is handed to the info buttons
		/// and the checkbox as their host.
		/// </summary>
		private PELMETRAContentPage ParentPage;
		public FCSettingsGeneralView(PELMETRAContentPage parentPage)
		{
			ParentPage = parentPage;
			BackgroundColor = Color.Black;

			var stack = new StackLayout();

			// Four columns, for the label, the entry, the unit label and the info button, matching
			// the child column indexes 0 to 3 used below.
			var grd = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Star, GridLength.Auto, PELMETRAGridLength.Auto, GridLength.Auto);
			grd.AddChild(new PELMETRASettingsLabel() { Text = "Session length: ", TextColor = Color.White, VerticalOptions=LayoutOptions.Center });
			grd.AddChild(txtSessionLength, 1);
			grd.AddChild(new PELMETRALabel() { Text = "flashcards", TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 2);
			grd.AddChild(new PELMETRAInfoButton("Info", "Number of flashcards to do in one session. We'll show you a results " +
				"page after you finished a session. You can always exit a session early with the exit button (shows you a review) or the back button (no review page, but progress is always saved).", ParentPage), 3);
			// Set before subscribing, so the initial fill does not trigger a save.
			txtSessionLength.Text = FCSettings.SessionLength.ToString();
			txtSessionLength.TextChanged += TxtSessionLength_TextChanged;
			stack.Children.Add(grd);

			grd = PELMETRAGrid.GetColumnsGrid(PELMETRAGridLength.Star, GridLength.Auto, PELMETRAGridLength.Auto, GridLength.Auto);
			grd.AddChild(new PELMETRASettingsLabel() { Text = "Set item as known after ", TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
			grd.AddChild(txtKnownTreshold, 1);
			grd.AddChild(new PELMETRASettingsLabel() { Text = "correct answers", TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 2);
			grd.AddChild(new PELMETRAInfoButton("Info", "We'll add the item to your known list after this number of correct answers in a row. We recommend numbers between 4 and 8 here, depending on your learning speed.", ParentPage), 3);
			txtKnownTreshold.Text = FCSettings.KnownTreshold.ToString();
			txtKnownTreshold.TextChanged += TxtKnownTreshold_TextChanged;

			stack.Children.Add(grd);

			grd = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);
			grd.AddChild(new PELMETRASettingsLabel("Add a new item") { TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
			grd.AddChild(new PELMETRAInfoButton("Info", "Increase this number if you're feeling overwhelmed with too many new items; reduce it if you feel there's too much repetition.\r\n" +
				"Items are added in the order in which they occur in the text. In review mode, characters or components that are part of your known words may be added as new items (depending on your settings).", ParentPage), 1);
			stack.AddChild(grd);

			var pAddAfter = new Picker();
			var addList = new List<string>();
			// Items run from 2 to 10, so index = value − 2: the default 4 selects index 2, "after
			// 4 correct answers in a row", and choosing index 5 saves 7.
			for (var i = 2; i <= 10; i++)
				addList.Add($"after {i} correct answers in a row");
			pAddAfter.ItemsSource = addList;
			pAddAfter.SelectedIndex = FCSettings.AddNewAfterNCorrectAnswers - 2;
			pAddAfter.SelectedIndexChanged += (o, e) =>
			{
				FCSettings.AddNewAfterNCorrectAnswers = pAddAfter.SelectedIndex + 2;
			};
			stack.AddChild(pAddAfter);

			// The callback saves the new checked state as soon as the checkbox passes it in.
			stack.AddChild(new PELMETRACheckBox("Play audio when showing the solution", "", FCSettings.PlayAudio, ParentPage, (val) =>
			{
				FCSettings.PlayAudio = val;
			}));

			var btnReset = new PELMETRAButton("Reset Flashcards", false) { Large = true };
			btnReset.SetMargin(-1, 10, -1, -1);
			btnReset.Clicked += BtnReset_Clicked;
			stack.AddChild(btnReset);

			var btnClearBlockedWords = new PELMETRAButton("Clear blocked words", false) { Large = true };
			btnClearBlockedWords.Clicked += BtnClearBlockedWords_Clicked;
			stack.AddChild(btnClearBlockedWords);

			Content = new ScrollView() { Content = stack };
		}

		private void TxtKnownTreshold_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Blank or non-integer text is ignored and leaves the stored threshold as it was. Any
			// value int.TryParse accepts is saved, so typing "12" saves 1 and then 12.
			if (!string.IsNullOrWhiteSpace(txtKnownTreshold.Text) && int.TryParse(txtKnownTreshold.Text, out var value))
				FCSettings.KnownTreshold = value;
		}

		private void TxtSessionLength_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Same rule as the threshold entry: only text that parses as an int replaces
			// SessionLength.
			if (!string.IsNullOrWhiteSpace(txtSessionLength.Text) && int.TryParse(txtSessionLength.Text, out var value))
				FCSettings.SessionLength = value;
		}

		private async void BtnClearBlockedWords_Clicked(object sender, EventArgs e)
		{
			// Nothing is deleted unless the user picks OK, and the toast appears only after
			// DeleteBlocked has been awaited.
			if (await ParentPage.DisplayAlert("Sure?", "This will clear all your blocked words (they will be added back to your study list when they occur in studied texts).", "OK", "Cancel"))
			{
				await FlashcardItemsCollection.DeleteBlocked();
				PELMETRAToast.Show("Blocked words cleared", true);
			}
		}
		private async void BtnReset_Clicked(object sender, EventArgs e)
		{
			// On OK, DropTable removes the flashcard data, and the toast follows once that call
			// completes.
			if (await ParentPage.DisplayAlert("Sure?", "This will reset all your flashcard data (your known and starred words will not be affected by this). Are you sure you want to do this?", "OK", "Cancel"))
			{
				await FlashcardItemsCollection.DropTable();
				PELMETRAToast.Show("Flashcard data reset", true);
			}
		}
	}
}
