using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TorlaDex.AndroidHost;
using TorlaDex.Model;
using TorlaDex.UI.MainMenuPages;
using TorlaDex.UI.MainPageAndHelpers;
using TorlaDex.UI.MainPageAndHelpers.RSSFeed;
using TorlaDex.UI.TextPageAndHelpers;
using Xamarin.Forms;
using Xunit;

namespace TorlaDex.Tests
{
	/// <summary>The Links tab on a feed served from this process, the drawer's word lists, and the exports and imports.</summary>
	[Collection(AppCollection.Name)]
	public class LinksListsImportTests
	{
		readonly AppFixture app;

		public LinksListsImportTests(AppFixture app)
		{
			this.app = app;
		}

		INavigation Navigation => ((FlyoutPage)app.App.MainPage).Detail.Navigation;

		/// <summary>The element and all below it, with a list's header, footer and rows, as the host walks.</summary>
		static IEnumerable<Element> All(Element element) => ((IElementController)element).LogicalChildren.ToList()
			.Concat(element is ListView list ? Rows(list).Append(list.Header as Element).Append(list.Footer as Element).OfType<Element>() : Enumerable.Empty<Element>())
			.SelectMany(All).Prepend(element);

		static IEnumerable<Cell> Rows(ListView list)
		{
			var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			return Enumerable.Range(0, rows.Count).Select(i => rows[i]).ToList();
		}

		async Task<T> Open<T>(T page) where T : Page
		{
			page.DescendantAdded += (sender, e) => HostPlatform.EnableTree(e.Element);
			await Navigation.PushAsync(page);
			HostPlatform.LayOut(app.App.MainPage);
			page.SendAppearing();
			return page;
		}

		/// <summary>Taps a toolbar item, button or tappable text of the page by its text.</summary>
		static void Tap(Page page, string text)
		{
			if (page.ToolbarItems.FirstOrDefault(t => t.Text == text) is IMenuItemController toolbarItem) {
				toolbarItem.Activate();
				return;
			}
			if (All(page).OfType<Button>().FirstOrDefault(b => b.Text == text) is IButtonController button) {
				button.SendClicked();
				return;
			}
			Element view = All(page).OfType<Label>().First(l => l.Text == text);
			while (!((View)view).GestureRecognizers.Any())
				view = view.Parent;
			foreach (TapGestureRecognizer recognizer in ((View)view).GestureRecognizers)
				recognizer.SendTapped((View)view);
		}

		/// <summary>Whether the page's list has rows (the vocabulary pages fill it a moment after appearing).</summary>
		static bool Filled(Page page) => All(page).OfType<ListView>().Any(list => list.ItemsSource?.Cast<object>().Any() == true);

		static async Task Until(Func<bool> done)
		{
			for (int i = 0; i < 300 && !done(); i++)
				await Task.Delay(50);
			Assert.True(done());
		}

		const string Feed = "<rss version=\"2.0\"><channel><title>t</title>" +
			"<item><title>我的家</title><pubDate>Fri, 18 Dec 2026 08:00:00 GMT</pubDate><description>&lt;p&gt;我家有三个人。&lt;/p&gt;&lt;p&gt;爸爸，妈妈和我。&lt;/p&gt;</description></item>" +
			"<item><title>我的朋友</title><pubDate>Tue, 15 Dec 2026 08:00:00 GMT</pubDate><description>我有一个朋友。</description></item>" +
			"<item><title>English</title><pubDate>Mon, 14 Dec 2026 08:00:00 GMT</pubDate><description>No Chinese here.</description></item>" +
			"</channel></rss>";

		/// <summary>
		/// A feed served on the loopback lists its items on the Links tab; a tapped item opens as a
		/// text without its HTML; when the free links are used up, a tap brings the premium message.
		/// </summary>
		[Fact]
		public void FeedItemsOpenAsTextsUntilTheFreeLinksRunOut()
		{
			var port = new TcpListener(IPAddress.Loopback, 0);
			port.Start();
			string url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
			port.Stop();
			var server = new HttpListener();
			server.Prefixes.Add(url);
			server.Start();
			_ = Task.Run(async () => {
				for (int request = 0; request < 5 && server.IsListening; request++) {
					HttpListenerContext context = await server.GetContextAsync();
					context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(Feed));
					context.Response.Close();
				}
			});
			var linkCount = typeof(Licensing).GetProperty(nameof(Licensing.TotalLinkCount));
			object linksBefore = linkCount.GetValue(null);
			var alerts = new List<string>();
			try {
				app.Run(async () => {
					Settings.Feeds = new List<FeedInfo> { new FeedInfo(url + "feed.xml", "Loopback") };
					FeedListView.FeedsUpdated = false;
					var page = await Open(new RSSFeedPage());
					FeedListView list = null;
					await Until(() => (list = All(page).OfType<FeedListView>().FirstOrDefault())?.ShownFeedItems.Count == 3);
					Assert.Equal(new[] { "我的家", "我的朋友", "English" }, list.ShownFeedItems.Select(n => n.Title));
					list.NotifyRowTapped(2, null); // "No Chinese text", answered OK: the busy overlay goes
					await Until(() => !All(page).OfType<ActivityIndicator>().Any());

					list.NotifyRowTapped(0, null);
					await Until(() => Navigation.NavigationStack.Last() is TextPage);
					string text = null;
					for (int i = 0; i < 100 && (text = await Annotation.SavedText.GetText()) == "Error loading text"; i++)
						await Task.Delay(50); // SaveNew writes in a later post
					Assert.Equal("我家有三个人。\r\n爸爸，妈妈和我。", text);
					await Navigation.PopAsync();
					All(page).OfType<Picker>().Last().SelectedIndex = 7; // a difficulty filter keeps both rated items
					Assert.Equal(2, list.ShownFeedItems.Count);
					Settings.Feeds.Add(new FeedInfo(url + "two.xml", "Two"));
					page.SendDisappearing(); // the tab shown again, as the phone does after the text
					page.SendAppearing();
					Assert.Equal(new[] { "All RSS feeds", "Loopback", "Two" }, All(page).OfType<Picker>().First().Items);

					linkCount.SetValue(null, Licensing.FreeLinks + 1);
					app.AnswerAlert = alert => { alerts.Add(alert.Title); return false; };
					list.NotifyRowTapped(1, null);
					await Until(() => alerts.Count > 0);
					Assert.Equal("Premium Feature", alerts.Single());
					Assert.IsType<RSSFeedPage>(Navigation.NavigationStack.Last());
				});
			} finally {
				app.AnswerAlert = alert => true;
				linkCount.SetValue(null, linksBefore);
				server.Close();
			}
		}

		/// <summary>A feed whose first item dates itself with a zone name keeps that item and the ones after it.</summary>
		[Fact]
		public void FeedItemsAfterADateWithAZoneName()
		{
			string file = Path.Combine(app.DataDir, "zone.xml");
			File.WriteAllText(file, Feed.Replace("08:00:00 GMT</pubDate><description>&lt;p&gt;", "08:00:00 EST</pubDate><description>&lt;p&gt;"));
			app.Run(async () => Assert.Equal(3, (await FeedService.GetFeedItems(new FeedInfo(new Uri(file).AbsoluteUri, "Zone"))).Count));
		}

		/// <summary>A feed added in the settings joins the feeds; "Restore defaults" puts back the app's own list; after a removal the next feed opens.</summary>
		[Fact]
		public void FeedsAreAddedAndRestoredFromTheSettings()
		{
			app.Run(async () => {
				var settings = await Open(new FeedSettingsPage());
				Tap(settings, "Add RSS Feed");
				await Until(() => Navigation.NavigationStack.Last() is EditFeedPage);
				var entries = All(Navigation.NavigationStack.Last()).OfType<Entry>().ToList();
				entries[0].Text = "http://127.0.0.1:1/added.xml";
				entries[1].Text = "Added";
				Assert.Equal(("http://127.0.0.1:1/added.xml", "Added"), (Settings.Feeds.Last().URL, Settings.Feeds.Last().Title));

				await Navigation.PopAsync();
				Tap(settings, "Restore defaults");
				Assert.Equal(Settings.DefaultFeeds.Select(n => n.URL), Settings.Feeds.Select(n => n.URL));
				Settings.Feeds = new List<FeedInfo> { new FeedInfo("http://127.0.0.1:1/a.xml", "A"), new FeedInfo("http://127.0.0.1:1/b.xml", "B") };
				settings.SendDisappearing();
				settings.SendAppearing();
				CustomCellFeedConfig.OnRemove(settings.Entries[0]); // the feed after a removed one opens
				All(settings).OfType<ListView>().Single().NotifyRowTapped(0, null);
				await Until(() => Navigation.NavigationStack.Last() is EditFeedPage);
				Assert.Equal("B", All(Navigation.NavigationStack.Last()).OfType<Entry>().ElementAt(1).Text);
				await Navigation.PopAsync();
				Settings.Feeds = new List<FeedInfo>();
			});
		}

		/// <summary>
		/// Words and sentences marked on the reading page show on the drawer's pages; a tap on a
		/// sentence's star deletes it, "Clear" empties the known words and the known characters.
		/// </summary>
		[Fact]
		public void ListPagesShowMarkedEntriesAndDeleteThem()
		{
			app.Run(async () => {
				await new KnownWord("公園", "公园", "我们去公园吧。").AddToList();
				await new StarredSent("今天天气很好。", "id§1|sc§今天天气很好。|tc§今天天氣很好。").AddToList();

				var sentences = await Open(new StarredSentsPage());
				await Until(() => sentences.Entries?.Count == 1);
				CustomCellStarredSentsPage.OnRemove(sentences.Entries[0].DisplayString);
				await Until(() => !StarredSentsList.DefInst.IsInListSync("今天天气很好。"));

				var words = await Open(new KnownWordsPage());
				await Until(() => Filled(words));
				Tap(words, "Export");
				Tap(words, "Copy to clipboard");
				await Until(() => ClipboardService.GetClipboard().Contains("公园\t") && ClipboardService.GetClipboard().Contains("park"));
				Tap(words, "Menu");
				Tap(words, "Clear Known Words");
				await Until(() => !KnownWordsList.DefInst.IsInListSync("公园"));

				await new KnownWord('园').AddToList();
				var chars = await Open(new KnownCharsPage());
				Assert.Contains("园", All(chars).OfType<Label>().Select(l => l.Text));
				Tap(chars, "Clear known characters");
				await Until(() => All(chars).OfType<Label>().Any(l => l.Text == "You know the following 0 simplified characters:"));
				Assert.EndsWith("\t\ttall", All(await Open(new RadicalsPage())).OfType<Label>().First().Text.TrimEnd());
			});
		}

		/// <summary>
		/// The starred words go to .txt and .csv files; all data goes to an .rlx file that the
		/// import page reads back with "Replace existing data", dropping what came after the export
		/// and knowing the imported characters.
		/// </summary>
		[Fact]
		public void VocabularyFilesAndReplacingImport()
		{
			app.Run(async () => {
				await new StarredWord("天氣", "天气", "今天天气很好。").AddToList();
				await new KnownWord('杯').AddToList();
				string documents = Path.Combine(app.DataDir, "sdcard", "Documents");
				Directory.CreateDirectory(documents);
				var before = Directory.GetFiles(documents, "*", SearchOption.AllDirectories);
				foreach (string file in before.Where(f => f.EndsWith(".rlx")))
					File.Delete(file);
				string NewFile(string pattern) => Directory.GetFiles(documents, pattern, SearchOption.AllDirectories).Except(before).SingleOrDefault();
				var starred = await Open(new StarredWordsPage());
				await Until(() => Filled(starred));
				Tap(starred, "Export");
				Tap(starred, "Export to .txt");
				Tap(starred, "Export to .csv (for Anki)");
				await Until(() => NewFile("*.txt") != null && NewFile("*.csv") != null);
				Assert.Contains("天气", File.ReadAllText(NewFile("*.txt")));
				Assert.Contains("天气,tiān qì - weather", File.ReadAllText(NewFile("*.csv")));

				var importExport = await Open(new ImportExportPage());
				Tap(importExport, "Export");
				string rlx = null;
				await Until(() => (rlx = NewFile("*.rlx")) != null);
				await new StarredWord("茶", "茶", "我喝茶。").AddToList();
				All(importExport).OfType<Picker>().Single().SelectedIndex = 1;
				var alerts = new List<string>();
				app.AnswerAlert = alert => { alerts.Add(alert.Message); return true; };
				Plugin.FilePicker.CrossFilePicker.NextFilePath = rlx;
				Tap(importExport, "Import");
				await Until(() => alerts.Contains("Successfully imported!"));
				app.AnswerAlert = alert => true;
				Assert.True(StarredWordsList.DefInst.IsInListSync("天气"));
				Assert.False(StarredWordsList.DefInst.IsInListSync("茶"));
				Assert.True(Settings.IsCharKnown('杯'));
			});
		}
	}
}
