using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TorlaDex.AndroidHost;
using TorlaDex.Model;
using TorlaDex.UI;
using TorlaDex.UI.MainMenuPages;
using TorlaDex.UI.MainMenuPages.Tutorial;
using TorlaDex.UI.MainPageAndHelpers;
using TorlaDex.UI.TextPageAndHelpers;
using Xamarin.Forms;
using Xunit;
using static TorlaDex.Tests.Views;

namespace TorlaDex.Tests
{
	/// <summary>First-run set-up, My Texts, texts from the clipboard and from files.</summary>
	[Collection(AppCollection.Name)]
	public class StartAndTextsTests
	{
		readonly AppFixture app;

		public StartAndTextsTests(AppFixture app)
		{
			this.app = app;
		}

		INavigation Navigation => ((FlyoutPage)app.App.MainPage).Detail.Navigation;

		Page Top => Navigation.NavigationStack.Last();

		/// <summary>A click on the button, else a tap on the nearest view around the text that has recognizers.</summary>
		static void Tap(Page page, string text)
		{
			if (Shown(page).OfType<Button>().FirstOrDefault(b => b.Text == text || (b.ImageSource as FileImageSource)?.File == text) is IButtonController button) {
				button.SendClicked();
				return;
			}
			Element view = Shown(page).OfType<Label>().First(l => Text(l) == text);
			while (!((View)view).GestureRecognizers.Any())
				view = view.Parent;
			foreach (TapGestureRecognizer recognizer in ((View)view).GestureRecognizers)
				recognizer.SendTapped((View)view);
		}

		List<Page> shownPages = new();
		readonly HashSet<Page> joined = new();

		/// <summary>As the host does: lays out, shows what joins the pages, sends Appearing/Disappearing.</summary>
		void Show()
		{
			HostPlatform.LayOut(app.App.MainPage);
			foreach (Page page in Navigation.NavigationStack.Where(joined.Add))
				page.DescendantAdded += (sender, e) => HostPlatform.EnableTree(e.Element);
			var shown = new List<Page>();
			for (Page page = app.App.MainPage; page != null; page = page is FlyoutPage flyout ? flyout.Detail : (page as IPageContainer<Page>)?.CurrentPage)
				shown.Add(page);
			foreach (Page page in shownPages.Except(shown).Reverse())
				page.SendDisappearing();
			shownPages = shown;
			shown.ForEach(page => page.SendAppearing());
		}

		/// <summary>Waits until a page of the type is on top and drawn.</summary>
		async Task<T> OnTop<T>(Func<T, bool> drawn = null) where T : Page
		{
			for (int i = 0; i < 300 && !(Top is T page && (drawn == null || drawn(page))); i++) {
				Show();
				await Task.Delay(50);
			}
			Show();
			return (T)Top;
		}

		void Back() => app.Run(async () => { await Navigation.PopAsync(); Show(); });

		async Task<LocalTextsPage> MyTexts()
		{
			await Navigation.PushAsync(new LocalTextsPage(false));
			return await OnTop<LocalTextsPage>(page => Shown(page).OfType<SavedFilesListView>().Any());
		}

		static bool Drawn(Page page) => Shown(page).OfType<HanziFramedLabel>().Any();

		Task<TextPage> Reading() => OnTop<TextPage>(Drawn);

		static List<SavedFilesListView.SavedTextViewModel> Rows(Page page) => Shown(page).OfType<SavedFilesListView>().Single().Entries.ToList();

		void Close() => app.Run(async () => { await Navigation.PopToRootAsync(); Show(); });

		/// <summary>Set-up (slider at 的) → tutorial, skipped → My Texts with 的 known and slow audio; the next start shows the main page.</summary>
		[Fact]
		public void SetupLeadsThroughTutorialToMyTexts()
		{
			var (vocabOptions, audioSpeed, hanziSize, pinyinSize) = (Settings.VocabOptions, Settings.AudioSpeed1, Settings.HanziFontSize, Settings.PinyinFontSize);
			try {
				Settings.AudioSpeed1 = Settings.AudioSpeeds.Medium;
				app.Run(async () => {
					await Navigation.PushAsync(new SetupPage(true));
					var setup = await OnTop<SetupPage>();
					Shown(setup).OfType<Slider>().First().Value = 1;
					Tap(setup, "Continue");
				});
				app.Run(async () => Tap(await OnTop<TutorialPage>(), "Skip Tutorial"));
				app.Run(async () => await OnTop<DSMainTabbedPage>());
				Assert.True(Settings.IsCharKnown('的'));
				Assert.Equal(Settings.AudioSpeeds.Slow, Settings.GetAudioSpeed(1));
				Assert.IsType<DSMainTabbedPage>(((NavigationPage)new DSMasterPage().Detail).RootPage);
			} finally {
				app.Run(() => Settings.RemoveKnownChar('的'));
				(Settings.VocabOptions, Settings.AudioSpeed1, Settings.HanziFontSize, Settings.PinyinFontSize) = (vocabOptions, audioSpeed, hanziSize, pinyinSize);
				Close();
			}
		}

		/// <summary>Set-up with an HSK level picked, then traditional characters with the slider left at 0: Continue leads on to the tutorial.</summary>
		[Fact]
		public void SetupForTraditionalAfterAnHSKLevel()
		{
			var saved = (Settings.VocabOptions, Settings.AudioSpeed1, Settings.HanziFontSize, Settings.PinyinFontSize, Settings.Traditional, Settings.ShowSimplAndTradInDictionary);
			try {
				app.Run(async () => {
					await Navigation.PushAsync(new SetupPage(true));
					var setup = await OnTop<SetupPage>();
					Shown(setup).OfType<Picker>().ElementAt(1).SelectedIndex = 1;
					Shown(setup).OfType<Picker>().First().SelectedIndex = 1;
					Tap(setup, "Continue");
				});
				Assert.IsType<TutorialPage>(Top);
			} finally {
				(Settings.VocabOptions, Settings.AudioSpeed1, Settings.HanziFontSize, Settings.PinyinFontSize, Settings.Traditional, Settings.ShowSimplAndTradInDictionary) = saved;
				Close();
			}
		}

		/// <summary>A text opens, moves on, shows its progress, reopens there; the trash deletes it. The Texts tab follows its setting.</summary>
		[Fact]
		public void MyTextsResumeAndDelete()
		{
			bool showStories = Settings.ShowStories;
			try {
				Settings.ShowStories = false;
				Assert.DoesNotContain(new DSMainTabbedPage().Children, p => p.Title == "Texts neu");
				Settings.ShowStories = true;
				Assert.Contains(new DSMainTabbedPage().Children, p => p.Title == "Texts neu");

				string text = string.Join("\n", Enumerable.Repeat("我每天早上六点起床。这件衣服太贵了。你知道火车站在哪里吗？他们在学校学习中文。", 6));
				app.Run(() => SavedText.GetExistingOrCreateNew("Fortsetzung", text));
				LocalTextsPage list = null;
				Page reader = null;
				app.Run(async () => list = await MyTexts());
				app.Run(async () => {
					Shown(list).OfType<SavedFilesListView>().Single().NotifyRowTapped(Rows(list).FindIndex(r => r.Title == "Fortsetzung"), null);
					reader = await Reading();
				});
				app.Run(async () => Tap(reader, "next.png"));
				Back();
				var row = Rows(list).Single(r => r.Title == "Fortsetzung");
				Assert.NotEqual("0", row.Percent.Split('§')[0]);

				app.Run(async () => {
					list.NavigateToTextPage(row.SavedText);
					reader = await Reading();
				});
				Assert.Equal(row.SavedText.CurrPosCharIdx, Annotation.CurrCharIndex);
				Back();

				app.Run(async () => SavedFilesListView.CustomCellSavedText.OnRemove(Rows(list).Single(r => r.Title == "Fortsetzung")));
				app.Run(async () => Assert.DoesNotContain(await SavedText.GetList(), t => t.Title == "Fortsetzung"));
			} finally {
				Settings.ShowStories = showStories;
				Close();
			}
		}

		/// <summary>"Read text from clipboard" opens the text on the reading page in its sentences; without Chinese it stays on My Texts; a web address opens the page's text.</summary>
		[Fact]
		public void ClipboardTextOpensInSentences()
		{
			var server = new HttpListener();
			try {
				ClipboardServiceHost.Text = "Meeting at 10:30, bring the slides.";
				app.Run(async () => Tap(await MyTexts(), "Read text from clipboard"));
				Assert.IsType<LocalTextsPage>(Top);
				ClipboardServiceHost.Text = "你好！我是中国人。我家在北京。今天天气很好。";
				app.Run(async () => Tap(await MyTexts(), "Read text from clipboard"));
				app.Run(async () => Assert.Equal("Clipboard text", (await Reading()).Title));
				Assert.Equal(new[] { "你好！", "我是中国人。", "我家在北京。", "今天天气很好。" }, Annotation.Sentences);
				Close();

				var port = new TcpListener(IPAddress.Loopback, 0);
				port.Start();
				ClipboardServiceHost.Text = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
				port.Stop();
				server.Prefixes.Add(ClipboardServiceHost.Text);
				server.Start();
				_ = server.GetContextAsync().ContinueWith(c => {
					c.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<html><body><p>我是学生。</p></body></html>"));
					c.Result.Response.Close();
				});
				app.Run(async () => Tap(await MyTexts(), "Read text from clipboard"));
				app.Run(async () => await Reading());
				Assert.Equal(new[] { "我是学生。" }, Annotation.Sentences);
			} finally {
				server.Close();
				Close();
			}
		}

		/// <summary>Taps "Open file" with the file picked; returns the page that opens.</summary>
		Page OpenFile(string name, byte[] data)
		{
			string path = Path.Combine(app.DataDir, name);
			File.WriteAllBytes(path, data);
			Plugin.FilePicker.CrossFilePicker.NextFilePath = path;
			Page opened = null;
			app.Run(async () => {
				var list = await MyTexts();
				Tap(list, "Open file");
				opened = await OnTop<Page>(page => page != list && !(page is TextPage && !Drawn(page)));
			});
			return opened;
		}

		/// <summary>A GBK .txt is decoded, an .HTML read as text; an .epub offers its chapters, the second premium only; a long text comes in parts.</summary>
		[Fact]
		public void FilesOpenAsTextsChaptersAndParts()
		{
			var answer = app.AnswerAlert;
			string alert = null;
			try {
				var page = OpenFile("故事.txt", CodePagesEncodingProvider.Instance.GetEncoding("gbk").GetBytes("我每天早上六点起床。这件衣服太贵了。"));
				Assert.Equal("故事", page.Title);
				Assert.Equal(new[] { "我每天早上六点起床。", "这件衣服太贵了。" }, Annotation.Sentences);
				Close();
				Assert.Equal("页", OpenFile("页.HTML", Encoding.UTF8.GetBytes("<html><body><p>我是学生。</p></body></html>")).Title);
				Assert.Equal(new[] { "我是学生。" }, Annotation.Sentences);
				Close();

				var epub = new MemoryStream();
				using (var zip = new ZipArchive(epub, ZipArchiveMode.Create))
					foreach (var (name, content) in new[] {
						("META-INF/container.xml", "<container xmlns='urn:oasis:names:tc:opendocument:xmlns:container'><rootfiles><rootfile full-path='a.opf'/></rootfiles></container>"),
						("a.opf", "<package xmlns='http://www.idpf.org/2007/opf' version='2.0'><metadata/><manifest><item id='t' href='t' media-type='application/x-dtbncx+xml'/><item id='c1' href='1.html' media-type='application/xhtml+xml'/>"
							+ "<item id='c2' href='2.html' media-type='application/xhtml+xml'/></manifest><spine toc='t'><itemref idref='c1'/><itemref idref='c2'/></spine></package>"),
						("t", "<ncx xmlns='http://www.daisy.org/z3986/2005/ncx/'><head/><docTitle/><navMap/></ncx>"),
						("1.html", "<html><head><title>第一章</title></head><body>我是学生。</body></html>"),
						("2.html", "<html><head><title>第二章</title></head><body>你是老师。</body></html>") })
						using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
							writer.Write(content);
				var chapters = Assert.IsType<ChaptersPage>(OpenFile("书.epub", epub.ToArray()));
				var picker = Shown(chapters).OfType<Picker>().Single();
				Assert.Equal(new[] { "1 - 第一章", "2 - 第二章" }, picker.Items);
				app.AnswerAlert = a => { alert = a.Title; return false; };
				app.Run(async () => { picker.SelectedIndex = 1; Tap(chapters, "Continue"); });
				Assert.Equal("Premium Feature", alert);
				Assert.Same(chapters, Top);
				app.Run(async () => { picker.SelectedIndex = 0; Tap(chapters, "Continue"); });
				app.Run(async () => Assert.Equal("书 - 1 - 第一章", (await Reading()).Title));
				Assert.Contains(Annotation.Sentences, s => s.Contains("我是学生。"));
				Close();

				string longText = string.Join("\n", Enumerable.Repeat("我每天早上六点起床。这件衣服太贵了。", 3000));
				var parts = Assert.IsType<TextSplitterPage>(OpenFile("长文.txt", Encoding.UTF8.GetBytes(longText)));
				Assert.Equal(new[] { "Sentences from 1 to 3000", "Sentences from 3001 to 6000" }, Shown(parts).OfType<Picker>().Single().Items);
			} finally {
				app.AnswerAlert = answer;
				Close();
			}
		}
	}
}
