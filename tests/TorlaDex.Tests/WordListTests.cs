using System.Linq;
using TorlaDex.Model;
using Xunit;

namespace TorlaDex.Tests
{
	/// <summary>The known words and characters, starred words and sentences, kept under both forms of a word.</summary>
	[Collection(AppCollection.Name)]
	public class WordListTests
	{
		readonly AppFixture app;

		public WordListTests(AppFixture app)
		{
			this.app = app;
		}

		/// <summary>
		/// An entry is stored once under its traditional key and found, in the database and in
		/// memory, by either form; deleting by either form removes it.
		/// </summary>
		[Theory]
		[InlineData("學習", "学习", "學習")]
		[InlineData("學習", "学习", "学习")]
		public void EntryIsFoundAndDeletedByEitherForm(string keyTrad, string keySimpl, string deleteBy)
		{
			app.Run(async () => {
				var list = StarredWordsList.DefInst;
				await list.Insert(new StarredWord(keyTrad, keySimpl, "我喜欢学习。"));
				await list.Insert(new StarredWord(keyTrad, keySimpl, "我喜欢学习。"));
				Assert.Single(await list.LoadList(), n => n.Key == keyTrad);
				foreach (string key in new[] { keyTrad, keySimpl }) {
					Assert.True(list.IsInListSync(key), key);
					Assert.Equal(keyTrad, (await list.GetIfInList(key))?.Key);
				}
				await list.Delete(deleteBy);
				foreach (string key in new[] { keyTrad, keySimpl }) {
					Assert.False(list.IsInListSync(key), key);
					Assert.False(await list.IsInListAsync(key), key);
				}
			});
		}

		/// <summary>Clearing the known characters deletes the single characters and keeps the words.</summary>
		[Fact]
		public void ClearingKnownCharactersKeepsWords()
		{
			app.Run(async () => {
				var list = KnownWordsList.DefInst;
				await list.Insert(new KnownWord('水'));
				await list.Insert(new KnownWord('火'));
				await list.Insert(new KnownWord("電話", "电话", "我打电话。"));
				Assert.True(await Settings.AddKnownChar('土', System.DateTime.MinValue) && (await list.LoadList()).Single(n => n.Key == "土").LearnedAt == System.DateTime.MinValue);
				Settings.ReadKnownChars();
				Assert.True(Settings.IsCharKnown('水') && Settings.IsCharKnown('火'));
				await list.DeleteAllChars();
				Settings.ReadKnownChars();
				Assert.False(Settings.IsCharKnown('水') || Settings.IsCharKnown('火'));
				Assert.False(await list.IsInListAsync("水") || list.IsInListSync("火"));
				Assert.True(await list.IsInListAsync("电话") && list.IsInListSync("電話"));
			});
		}

		/// <summary>
		/// Marking a word known (as the dictionary view's toggle does) marks its characters known
		/// and takes it off the starred list; starring it again takes it off the known list;
		/// a known character toggled again is no longer known.
		/// </summary>
		[Fact]
		public void KnownAndStarredExcludeEachOther()
		{
			app.Run(async () => {
				Assert.True(await new StarredWord("北京", "北京", "我家在北京。").ListToggle());
				Assert.True(await new KnownWord("北京", "北京", "我家在北京。").ListToggle());
				Assert.True(KnownWordsList.DefInst.IsInListSync("北京"));
				Assert.False(StarredWordsList.DefInst.IsInListSync("北京"));
				Assert.True(Settings.IsCharKnown('北') && Settings.IsCharKnown('京'));
				Assert.True(await new KnownWord("考試", "考试", "考试以前他觉得很辛苦。").ListToggle() && Settings.IsCharKnown('试'));

				Assert.True(await new StarredWord("北京", "北京", "我家在北京。").ListToggle());
				Assert.False(await KnownWordsList.DefInst.IsInListAsync("北京"));

				Assert.False(await new KnownWord("北", "北", "我家在北京。").ListToggle());
				Assert.False(Settings.IsCharKnown('北') || KnownWordsList.DefInst.IsInListSync("北"));
			});
		}
	}
}
