using System;
using TorlaDex.Model;
using TorlaDex.UI.MainMenuPages;
using Xunit;

namespace TorlaDex.Tests
{
	/// <summary>What the free version allows; the billing stand-in sells nothing.</summary>
	[Collection(AppCollection.Name)]
	public class LicensingTests
	{
		readonly AppFixture app;

		public LicensingTests(AppFixture app)
		{
			this.app = app;
		}

		/// <summary>After the start's restore of purchases the app is unpaid, and still reads every sentence of any text.</summary>
		[Fact]
		public void RestoredPurchasesLeaveTheFreeVersion()
		{
			app.Run(async () => {
				await Globals.RestorePurchases();
				Assert.False(Licensing.HasPremiumBundle);
				Assert.False(Licensing.IsInFreePeriod);
				foreach (Modules module in new[] { Modules.Translations, Modules.Exercises, Modules.Flashcards, Modules.Links, Modules.FileReader, Modules.StrokeOrder })
					Assert.False(Licensing.HasModule(module), module.ToString());
				Assert.True(Licensing.CanReadSentence(new SavedText("Own text", 0, DSTextType.PlainText), 500));
				Assert.True(Licensing.CanReadSentence(new SavedText("Built-in text", 0, DSTextType.DSText, false), 500));
			});
		}

		/// <summary>
		/// Each day eleven sentences are translated free; a sentence translated today stays
		/// translated, the twelfth is refused, and the next day starts again.
		/// </summary>
		[Fact]
		public void ElevenTranslationsADay()
		{
			Licensing.SetLastUsedDateToYesterday();
			Guid text = Guid.NewGuid();
			for (int sentence = 0; sentence < Licensing.FreeDialyTranslation; sentence++)
				Assert.True(Licensing.AddToTodaysTranslationList(text, sentence));
			Assert.True(Licensing.AddToTodaysTranslationList(text, 0));
			Assert.False(Licensing.AddToTodaysTranslationList(text, Licensing.FreeDialyTranslation));
			Licensing.SetLastUsedDateToYesterday();
			Assert.True(Licensing.AddToTodaysTranslationList(text, Licensing.FreeDialyTranslation));
		}

		/// <summary>
		/// Flashcards, exercises and links are free for a number of uses in all; the next one is
		/// refused.
		/// </summary>
		[Theory]
		[InlineData(Modules.Flashcards)]
		[InlineData(Modules.Exercises)]
		[InlineData(Modules.Links)]
		public void FreeUsesRunOut(Modules module)
		{
			// As FCPage and the exercises check before they count; the links page counts the item it opens, then checks.
			Func<bool> use;
			int left;
			switch (module) {
			case Modules.Flashcards:
				left = Licensing.FreeFlashcards - Licensing.TotalFlashcardCount;
				use = () => Licensing.CanDoFlashcards && Count(Licensing.IncrementTotalFlashcardCount);
				break;
			case Modules.Exercises:
				left = Licensing.TotalFreeExercises - Licensing.TotalExerciseCount;
				use = () => Licensing.CanDoExercises && Count(Licensing.IncrementTotalExerciseCount);
				break;
			default:
				left = Licensing.FreeLinks - Licensing.TotalLinkCount;
				use = () => Count(Licensing.IncrementTotalLinkCount) && Licensing.CanOpenLink;
				break;
			}
			KeepCount("Total" + (module == Modules.Links ? "Link" : module == Modules.Flashcards ? "Flashcard" : "Exercise") + "Count", () => {
				for (int i = 0; i < left; i++)
					Assert.True(use(), "use " + (i + 1) + " of " + left);
				Assert.False(use());
			});
		}

		/// <summary>Runs the body, then puts the count of free uses back, so that the other tests still have theirs.</summary>
		static void KeepCount(string countProperty, Action body)
		{
			var count = typeof(Licensing).GetProperty(countProperty);
			object before = count.GetValue(null);
			try {
				body();
			} finally {
				count.SetValue(null, before);
			}
		}

		static bool Count(Action increment)
		{
			increment();
			return true;
		}

		/// <summary>
		/// An export in the free version asks first; a refusal doesn't count, five exports are
		/// free, then the premium message comes instead.
		/// </summary>
		[Fact]
		public void FiveFreeExports()
		{
			app.Run(async () => {
				var page = new ImportExportPage();
				AndroidHost.HostPlatform.EnableTree(page);
				bool accept = false;
				string lastAlert = null;
				app.AnswerAlert = alert => {
					lastAlert = alert.Title;
					return accept && alert.Title == "Premium trial";
				};
				object before = Licensing.TotalExportsCount;
				try {
					Assert.False(await Licensing.CanExport(page));
					Assert.Equal("Premium trial", lastAlert);
					accept = true;
					for (int export = 0; export < Licensing.FreeExports; export++)
						Assert.True(await Licensing.CanExport(page), "export " + (export + 1));
					Assert.False(await Licensing.CanExport(page));
					Assert.Equal("Premium Feature", lastAlert);
				} finally {
					app.AnswerAlert = alert => true;
					typeof(Licensing).GetProperty(nameof(Licensing.TotalExportsCount)).SetValue(null, before);
				}
			});
		}
	}
}
