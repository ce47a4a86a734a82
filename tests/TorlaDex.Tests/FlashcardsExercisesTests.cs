using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TorlaDex.AndroidHost;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Exercises;
using TorlaDex.UI.Flashcards;
using TorlaDex.UI.Flashcards.Config;
using Xamarin.Forms;
using Xunit;
using static TorlaDex.Tests.Views;

namespace TorlaDex.Tests
{
	/// <summary>Flashcards for a text (answer, undo, block) and typing exercises, driven as the host drives the pages.</summary>
	[Collection(AppCollection.Name)]
	public class FlashcardsExercisesTests
	{
		readonly AppFixture app;

		public FlashcardsExercisesTests(AppFixture app)
		{
			this.app = app;
		}

		INavigation Navigation => ((FlyoutPage)app.App.MainPage).Detail.Navigation;

		/// <summary>Pushes the page and shows it as the host does (laid out, its views shown, Appearing sent).</summary>
		async Task Open(Page page)
		{
			page.DescendantAdded += (sender, e) => HostPlatform.EnableTree(e.Element);
			await Navigation.PushAsync(page);
			HostPlatform.LayOut(app.App.MainPage);
			page.SendAppearing();
		}

		static async Task<T> WaitFor<T>(Func<T> find) where T : class
		{
			for (int i = 0; i < 400; i++) {
				if (find() is T found)
					return found;
				await Task.Delay(50);
			}
			return find();
		}

		static Button ButtonOf(Page page, Func<Button, bool> match) => Shown(page).OfType<Button>().FirstOrDefault(b => b.IsEnabled && match(b));

		static Label LabelOf(Page page, string text) => Shown(page).OfType<Label>().FirstOrDefault(l => Text(l) == text);

		static string CardKey(FCPage page) => ((FlashcardViewModel)typeof(FCPage).GetProperty("VM", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page))?.Key;

		static int CardNumber(FCPage page) => int.TryParse(page.Title.Split(' ')[0], out int number) ? number : 0;

		/// <summary>The next step of a card: Next, else the correct multiple-choice option.</summary>
		static async Task Answer(FCPage page)
		{
			var button = await WaitFor(() => ButtonOf(page, b => b.Text == "Next" || b.GetType().Name == "PELMETRAFlashcardButton"
				&& ((PELMETRAButton)b).ClickedColor == Color.Green));
			Assert.True(button != null, page.Title + ": " + string.Join(" | ", Shown(page).OfType<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text)));
			((IButtonController)button).SendClicked();
			await Task.Delay(600);
		}

		/// <summary>
		/// With "known after 1 correct answer", a word answered right is added to the known list; the
		/// undo link takes it off again, and the word then comes back once as a new card, after that
		/// drawn as any other card, never on two cards in a row. Block Word takes the shown word out
		/// of the session and stores it blocked.
		/// </summary>
		[Fact]
		public void UndoneWordComesBackOnceAndBlockedWordIsSkipped()
		{
			var (threshold, tutorial, upToPos) = (FCSettings.KnownTreshold, Settings.ShowFCTutorial, FCSettings.Text.OnlyAddItemsUpToCurrPos);
			var page = (FCPage)null;
			try {
				(FCSettings.KnownTreshold, Settings.ShowFCTutorial, FCSettings.Text.OnlyAddItemsUpToCurrPos) = (1, false, false);
				app.Run(async () => {
					await HSK.LoadDefInst(true); // as My Texts does before its flashcards button is used
					var text = (await SavedText.GetList()).First(t => t.Title == "HSK 1 Sentences");
					await Open(page = new FCPage(text));
				});
				string known = null;
				for (int i = 0; i < 40 && known == null; i++)
					app.Run(async () => {
						await Answer(page);
						if (LabelOf(page, "Added to known list. Tap to undo.") is Label undo) {
							known = CardKey(page);
							foreach (TapGestureRecognizer tap in undo.GestureRecognizers)
								tap.SendTapped(undo);
						}
					});
				Assert.NotNull(known);
				app.Run(async () => {
					await Task.Delay(300);
					Assert.False(await KnownWordsList.DefInst.IsInListAsync(known));
				});
				var next = new Dictionary<int, string>();
				for (int i = 0; i < 12 && next.Count < 4; i++)
					app.Run(async () => {
						await Answer(page);
						await WaitFor(() => ButtonOf(page, b => true));
						next[CardNumber(page)] = CardKey(page);
					});
				Assert.DoesNotContain($" {known} {known} ", $" {string.Join(" ", next.Values)} ");

				int shown = CardNumber(page);
				app.Run(() => { page.SendDisappearing(); page.SendAppearing(); return Task.CompletedTask; }); // to Settings or Feedback and back
				Assert.Equal(shown, CardNumber(page));

				string blocked = null;
				app.Run(async () => {
					blocked = CardKey(page);
					((IMenuItemController)page.ToolbarItems.First(t => t.Text == "Block Word")).Activate();
					int card = CardNumber(page);
					await WaitFor(() => CardNumber(page) > card ? page : null);
					Assert.NotEqual(blocked, CardKey(page));
					Assert.Contains(await FCItem.GetList(), n => n.Key == blocked && n.Blocked);
				});
			} finally {
				(FCSettings.KnownTreshold, Settings.ShowFCTutorial, FCSettings.Text.OnlyAddItemsUpToCurrPos) = (threshold, tutorial, upToPos);
				app.Run(async () => { await FCItem.DeleteAll(); await Navigation.PopToRootAsync(); });
			}
		}

		/// <summary>
		/// Pinyin typing for the sentences of a text: the exercise opens (its size handler runs before
		/// its views exist), typed pinyin with tone numbers is checked, and Continue leads to the next sentence.
		/// </summary>
		[Fact]
		public void PinyinTypingExerciseChecksTheTypedSentence()
		{
			var kinds = (ExerciseSettings.DoSentenceMatchingExercises, ExerciseSettings.DoMissingWordExercises, ExerciseSettings.DoAssembleSentenceExercises, ExerciseSettings.DoPinyinTypingExercises, Settings.ShowExercisesTutorial);
			try {
				(ExerciseSettings.DoSentenceMatchingExercises, ExerciseSettings.DoMissingWordExercises, ExerciseSettings.DoAssembleSentenceExercises, ExerciseSettings.DoPinyinTypingExercises, Settings.ShowExercisesTutorial) = (false, false, false, true, false);
				ExercisesPage page = null;
				app.Run(async () => {
					var text = (await SavedText.GetList()).First(t => t.Title == "HSK 1 Sentences");
					await Annotation.AnnotateText(true, false, text, true);
					await Open(page = new ExercisesPage(() => { }, new List<int> { 0, 1 }, false));
					var entry = await WaitFor(() => Shown(page).OfType<Entry>().FirstOrDefault());
					Assert.StartsWith("1/2", page.Title);
					entry.Text = "Wo3 shi4 xue2sheng5.";
					Assert.NotNull(LabelOf(page, "Correct!"));
					((IButtonController)ButtonOf(page, b => b.Text == "Continue")).SendClicked();
					await WaitFor(() => page.Title.StartsWith("2/2") ? page : null);
					Assert.StartsWith("2/2", page.Title);
					page.SendDisappearing(); page.SendAppearing(); // to Settings or Feedback and back
					Assert.StartsWith("2/2", page.Title);
				});
			} finally {
				(ExerciseSettings.DoSentenceMatchingExercises, ExerciseSettings.DoMissingWordExercises, ExerciseSettings.DoAssembleSentenceExercises, ExerciseSettings.DoPinyinTypingExercises, Settings.ShowExercisesTutorial) = kinds;
				app.Run(() => Navigation.PopToRootAsync());
			}
		}

		/// <summary>Sentence matching over four sentences offers four different options.</summary>
		[Fact]
		public void SentenceMatchingOffersFourDifferentOptions()
		{
			app.Run(async () => {
				var text = (await SavedText.GetList()).First(t => t.Title == "HSK 1 Sentences");
				await Annotation.AnnotateText(true, false, text, true);
				for (int i = 0; i < 4; i++) {
					var view = new GuessTranslationsView(0, new List<int> { 0, 1, 2, 3 }, null);
					var options = (List<string>)typeof(GuessTranslationsView).GetProperty("SentsRes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
					Assert.Equal(4, options.Distinct().Count());
				}
			});
		}
	}
}
