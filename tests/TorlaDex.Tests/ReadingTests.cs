using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TorlaDex.AndroidHost;
using TorlaDex.Model;
using TorlaDex.UI.TextPageAndHelpers;
using Xamarin.Forms;
using Xunit;
using static TorlaDex.Tests.Views;

namespace TorlaDex.Tests
{
	/// <summary>The reading page, its dictionary view, marking words and sentences, search, saving and the end of a text.</summary>
	[Collection(AppCollection.Name)]
	public class ReadingTests
	{
		readonly AppFixture app;

		public ReadingTests(AppFixture app)
		{
			this.app = app;
		}

		INavigation Navigation => ((FlyoutPage)app.App.MainPage).Detail.Navigation;

		static string Screen(Page page) => string.Join("\n", Shown(page).OfType<Label>().Select(Text));

		static Label LabelOf(Page page, string text) => Shown(page).OfType<Label>().First(l => Text(l) == text);

		static Element Picture(Page page, string file) =>
			Shown(page).First(e => (e.GetType().GetProperties().FirstOrDefault(p => p.Name == "Source")?.GetValue(e) ?? (e as Button)?.ImageSource) is FileImageSource f && f.File == file);

		static void Menu(TextPage page, string item) => page.GetMenuItems(true).First(m => m.Text == item).OnClicked();

		/// <summary>Opens the text as My Texts does and gives the page the screen.</summary>
		async Task<TextPage> Open(SavedText text)
		{
			Annotation.SavedText = text;
			var page = new TextPage();
			page.DescendantAdded += (sender, e) => HostPlatform.EnableTree(e.Element);
			await Navigation.PushAsync(page);
			HostPlatform.LayOut(app.App.MainPage);
			return page;
		}

		async Task<TextPage> OpenBuiltIn(string title) => await Drawn(await Open((await SavedText.GetList()).First(t => t.Title == title)));

		/// <summary>Waits for the page's annotation, which runs beside the UI thread, to draw the first words.</summary>
		static async Task<TextPage> Drawn(TextPage page)
		{
			while (!Shown(page).OfType<HanziFramedLabel>().Any())
				await Task.Delay(50);
			return page;
		}

		void Close() => app.Run(() => Navigation.PopToRootAsync());

		/// <summary>
		/// The words show with pinyin and tone colours, which the menu turns off; in sentence mode,
		/// chosen from the mode button, "next" moves one sentence on and the percentage follows.
		/// </summary>
		[Fact]
		public void PageShowsPinyinAndColoursAndMovesBySentence()
		{
			TextPage page = null;
			bool toneColor = Settings.ToneColor;
			PageModes mode = Settings.PageMode;
			Color Colour() => Shown(page).OfType<HanziFramedLabel>().First(h => h.HanziChar == '我').Children.OfType<Label>().First().FormattedText.Spans[0].ForegroundColor;
			try {
				Settings.ToneColor = true;
				app.Run(async () => page = await OpenBuiltIn("HSK 1 Sentences"));
				Assert.Contains("xué", Shown(page).OfType<PinyinFramedLabel>().SelectMany(Shown).OfType<Label>().Select(Text));
				Assert.Equal(Hanzi.GetToneColor(3, "wo"), Colour());
				app.Run(async () => Menu(page, "Toggle Tone Colors"));
				Assert.Equal(Settings.TextColor, Colour());

				app.Run(async () => Tap(Picture(page, "pagemode.png")));
				app.Run(async () => Tap(LabelOf(page, "Sentence Mode")));
				app.Run(async () => Tap(Picture(page, "next.png")));
				Assert.Equal(1, Annotation.CurrSentenceIdx);
				Assert.Contains("20%", Screen(page).Split('\n'));
			} finally {
				Settings.ToneColor = toneColor;
				Settings.PageMode = mode;
				Close();
			}
		}

		/// <summary>
		/// A tapped character opens the dictionary on its word; the Character tab shows the
		/// character's components and its confusable characters; the stroke order diagram shows for
		/// a free character (你) and the premium message for another (我).
		/// </summary>
		[Fact]
		public void DictionaryShowsWordThenCharacter()
		{
			TextPage page = null;
			try {
				app.Run(async () => page = await OpenBuiltIn("HSK 1 Sentences"));
				app.Run(async () => Tap(Shown(page).OfType<HanziFramedLabel>().First(h => h.HanziChar == '天')));
				Assert.Contains("HSK Level: 1 Frequency: ", Screen(page));
				Assert.Contains("tomorrow", Screen(page));
				app.Run(async () => Tap(Shown(page).OfType<Button>().First(b => b.Text == "Character")));
				Assert.Contains("大\r\nbig", Screen(page));
				Assert.Contains("Don't confuse with: 大 太 夫", Screen(page));

				app.Run(async () => Tap(Shown(page).OfType<HanziFramedLabel>().First(h => h.HanziChar == '我')));
				Assert.Contains("Stroke order diagram available\nTap to get the Premium Version to see it", Screen(page));

				app.Run(async () => Tap(Shown(page).OfType<HanziFramedLabel>().First(h => h.HanziChar == '你')));
				Assert.Contains(Shown(page).OfType<CachedImage>(), image => (image.Source as UriImageSource)?.Uri.AbsoluteUri.Contains("%E4%BD%A0") == true);
			} finally {
				Close();
			}
		}

		/// <summary>
		/// The dictionary's check mark and star put the word on the known and the starred list, the
		/// star of the Sentence tab puts the sentence of the text on the starred sentences, and the
		/// menu copies the sentence.
		/// </summary>
		[Fact]
		public void WordsAndSentencesAreMarkedAndStored()
		{
			TextPage page = null;
			try {
				app.Run(async () => page = await OpenBuiltIn("HSK 1 Sentences"));
				app.Run(async () => Tap(Shown(page).OfType<HanziFramedLabel>().First(h => h.HanziChar == '学')));
				app.Run(async () => Tap(Picture(page, "check_grey.png")));
				Assert.True(KnownWordsList.DefInst.IsInListSync("学生"));
				app.Run(async () => Tap(Picture(page, "notstarred.png")));
				Assert.True(StarredWordsList.DefInst.IsInListSync("学生"));

				app.Run(async () => Tap(Shown(page).OfType<Button>().First(b => b.Text == "Sentence")));
				app.Run(async () => Tap(Picture(page, "notstarred.png")));
				Assert.True(StarredSentsList.DefInst.IsInListSync(Annotation.Sentences[0]));
				Assert.Equal(new List<int> { 0 }, Annotation.GetStarredSents());

				app.Run(async () => Menu(page, "Copy Sentence"));
				Assert.Equal("我是学生。", DependencyService.Get<IClipboardService>().GetClipboard());

				app.Run(async () => Tap(Picture(page, "forward.png")));
				app.Run(async () => Tap(Picture(page, "notstarred.png")));
				Assert.Equal(new List<int> { 0, 1 }, Annotation.GetStarredSents());
				app.Run(async () => Tap(Shown(page).OfType<Button>().First(b => b.Text == "Word")));
				Assert.Contains("HSK Level: 1 Frequency: 98/100\r\nyou", Screen(page));
			} finally {
				app.Run(async () => {
					await KnownWordsList.DefInst.DeleteAll();
					await StarredWordsList.DefInst.DeleteAll();
					await StarredSentsList.DefInst.DeleteAll();
				});
				Close();
			}
		}

		/// <summary>
		/// A text read from the clipboard (as My Texts reads it): a search result opens its sentence, Save keeps the text
		/// under the title typed, and "next" on the last page shows the end-of-text actions: the
		/// vocab list of the entire text, and Restart, which goes back to the first sentence.
		/// </summary>
		[Fact]
		public void SearchSaveAndEndOfText()
		{
			TextPage page = null;
			try {
				DependencyService.Get<IClipboardService>().SetClipboard("我是学生。你叫什么名字？我想去商店买水果。明天会下雨吗？他们在饭馆吃饭。");
				app.Run(async () => page = await Drawn(await Open(await SavedText.GetTextFromClipboard(Navigation.NavigationStack.Last()))));
				app.Run(async () => {
					Menu(page, "Search & Navigation");
					HostPlatform.LayOut(app.App.MainPage);
				});
				var search = (SearchPage)Navigation.NavigationStack.Last();
				app.Run(async () => {
					Shown(search).OfType<Entry>().Last().Text = "下雨";
					Tap(Shown(search).OfType<Button>().First(b => b.Text == "Search"));
				});
				app.Run(async () => Shown(search).OfType<ListView>().Single().NotifyRowTapped(0, null));
				Assert.Equal(3, Annotation.CurrSentenceIdx);

				app.Run(async () => Menu(page, "Save Text"));
				app.Run(async () => {
					Shown(page).OfType<Entry>().Single().Text = "Lesetest";
					Tap(Shown(page).OfType<Button>().First(b => b.Text == "Save"));
				});
				Assert.Equal("Lesetest", page.Title);
				app.Run(async () => Assert.Contains(await SavedText.GetList(), t => t.Title == "Lesetest"));

				app.Run(async () => Tap(Picture(page, "next.png")));
				Assert.Contains("Congratulations!", Screen(page));
				app.Run(async () => Tap(LabelOf(page, "* Review the vocab list for the entire text")));
				Assert.Contains(((VocabPage)Navigation.NavigationStack.Last()).WordsPage, w => w.Key == "学生");
				app.Run(() => Navigation.PopAsync());
				app.Run(async () => Tap(LabelOf(page, "* Restart from the beginning")));
				Assert.Equal(0, Annotation.CurrSentenceIdx);
			} finally {
				Close();
			}
		}
	}
}
