using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TorlaDex.Model;
using TorlaDex.UI.Flashcards;
using TorlaDex.UI.Flashcards.Config;
using TorlaDex.UI.Flashcards.Data;
using Xunit;

namespace TorlaDex.Tests
{
	[Collection(AppCollection.Name)]
	public class FlashcardTests
	{
		readonly AppFixture app;

		public FlashcardTests(AppFixture app)
		{
			this.app = app;
		}

		/// <summary>
		/// A starred word comes to the review deck as a new card. Its first answer only makes it
		/// a learned card; each further correct answer counts, and when the count reaches the
		/// known threshold the word is known; a wrong answer halves the count and, below the
		/// threshold, takes the word off the known list again.
		/// </summary>
		[Fact]
		public void CorrectAnswersMakeAWordKnown()
		{
			app.Run(async () => {
				await StarredWordsList.DefInst.DeleteAll();
				await new StarredWord("朋友", "朋友", "他是我的朋友。").AddToList();
				var deck = new ReviewFlashcardItemsCollection();
				await deck.InitList();
				var (card, _) = await deck.GetNext();
				Assert.Equal("朋友", card.Key);
				Assert.True(card.IsNewItem);

				var stats = new FCStats();
				for (int answer = 0; answer <= FCSettings.KnownTreshold; answer++) {
					Assert.False(await KnownWordsList.DefInst.IsInListAsync("朋友"), "known before answer " + (answer + 1));
					await deck.UpdateCurrItem(true, stats);
					Assert.Equal(answer, card.CorrectAnswersCount);
				}
				Assert.True(await KnownWordsList.DefInst.IsInListAsync("朋友"));
				Assert.Equal(new[] { "朋友" }, stats.WordsSetKnown);

				await deck.UpdateCurrItem(false, stats);
				Assert.Equal(FCSettings.KnownTreshold / 2, card.CorrectAnswersCount);
				Assert.False(await KnownWordsList.DefInst.IsInListAsync("朋友"));
				Assert.Equal(new[] { "朋友" }, stats.WordsSetUnknown);
				Assert.Equal(card.CorrectAnswersCount, (await FCItem.GetList()).Single(n => n.KeyTrad == "朋友").CorrectAnswersCount);
			});
		}

		/// <summary>
		/// A text's new character counts as already in the review list only when that character's
		/// card is there, not when any other card of its group is.
		/// </summary>
		[Fact]
		public void TextDeckLooksForTheSameCardInTheReviewList()
		{
			app.Run(async () => {
				try {
					await FCItem.CreateTable();
					await new ReviewFlashcardItemsCollection().Save(new FCItem('朋', FlashcardGroups.Hanzi, 1));
					var text = (await SavedText.GetList()).First(t => t.Title == "HSK 1 Sentences");
					await Annotation.AnnotateText(true, false, text, true);
					var deck = new TextFlashcardItemsCollection(text);
					var inReview = typeof(TextFlashcardItemsCollection).GetMethod("ItemIsInReviewList", BindingFlags.NonPublic | BindingFlags.Instance);
					Assert.True(await (Task<bool>)inReview.Invoke(deck, new object[] { new FCItem('朋', FlashcardGroups.Hanzi, 0, text.ID) }));
					Assert.False(await (Task<bool>)inReview.Invoke(deck, new object[] { new FCItem('友', FlashcardGroups.Hanzi, 0, text.ID) }));
				} finally {
					await FCItem.DeleteAll();
				}
			});
		}

		/// <summary>With the first card blocked and no new card to add, Next after the second card ends the session.</summary>
		[Fact]
		public void NextWithOnlyTheShownCardLeftEndsTheSession()
		{
			var show = FCSettings.Review.ItemsToShow;
			try {
				FCSettings.Review.ItemsToShow = FCSettings.ShowItemsMode.StarredOnly;
				app.Run(async () => {
					await StarredWordsList.DefInst.DeleteAll();
					await new StarredWord("朋友", "朋友", "他是我的朋友。").AddToList();
					await new StarredWord("公園", "公园", "我每天去公园。").AddToList();
					var deck = new ReviewFlashcardItemsCollection();
					await deck.InitList();
					for (int card = 0; card < 2; card++) {
						(await deck.GetNext()).Item1.Blocked = card == 0;
						await deck.UpdateCurrItem(true, new FCStats());
					}
					Assert.Equal(new Tuple<FCItem, bool>(null, true), await deck.GetNext());
				});
			} finally {
				FCSettings.Review.ItemsToShow = show;
				app.Run(() => FCItem.DeleteAll());
			}
		}
	}
}
