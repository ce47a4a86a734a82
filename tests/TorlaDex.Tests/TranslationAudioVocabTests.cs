using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TorlaDex.AndroidHost;
using TorlaDex.Model;
using TorlaDex.UI.TextPageAndHelpers;
using TorlaDex.UI.VocabListAndHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static TorlaDex.Tests.Views;

namespace TorlaDex.Tests
{
	/// <summary>Sentence translation, audio and the vocabulary list of the reading page.</summary>
	[Collection(AppCollection.Name)]
	public class TranslationAudioVocabTests
	{
		readonly AppFixture app;

		public TranslationAudioVocabTests(AppFixture app)
		{
			this.app = app;
		}

		INavigation Navigation => ((FlyoutPage)app.App.MainPage).Detail.Navigation;

		static IEnumerable<Element> All(Element element, bool shownOnly = true)
		{
			if (shownOnly && element is VisualElement visual && !visual.IsVisible)
				yield break;
			yield return element;
			var children = ((IElementController)element).LogicalChildren.ToList();
			if (element is ListView list && list.Header is View header)
				children.Insert(0, header);
			foreach (Element child in children)
				foreach (Element descendant in All(child, shownOnly))
					yield return descendant;
		}

		static string Screen(Page page) => string.Join("\n", All(page).OfType<Label>().Select(Text));

		static Element Picture(Page page, string file) =>
			All(page).First(e => (e.GetType().GetProperty("Source")?.GetValue(e) ?? (e as Button)?.ImageSource) is FileImageSource f && f.File == file);

		/// <summary>Opens HSK 1 Sentences in sentence mode as My Texts does and waits for its first sentence.</summary>
		async Task<TextPage> OpenHsk1()
		{
			Settings.PageMode = PageModes.Sentence;
			Annotation.SavedText = (await SavedText.GetList()).First(t => t.Title == "HSK 1 Sentences");
			var page = new TextPage();
			page.DescendantAdded += (sender, e) => HostPlatform.EnableTree(e.Element);
			await Navigation.PushAsync(page);
			await Until(() => {
				HostPlatform.LayOut(app.App.MainPage);
				return Screen(page).Contains("Tap to show");
			});
			return page;
		}

		static async Task Until(Func<bool> condition)
		{
			for (var clock = Stopwatch.StartNew(); !condition(); await Task.Delay(50))
				if (clock.ElapsedMilliseconds > 20000)
					throw new TimeoutException();
		}

		static string SourceFolder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

		void Close() => app.Run(() => Navigation.PopToRootAsync());

		/// <summary>
		/// On a new day the free user has 10 more free sentences; a tap shows the stored English and
		/// the translation stand-in's answer in the native language; with no server the app's error;
		/// under the default type an English-language user gets the English.
		/// </summary>
		[Fact]
		public void SentenceTranslatesThroughServiceOrShowsError()
		{
			string language = Settings.SystemLanguage, url = Settings.TranslationServiceURL;
			TransTypes type = Settings.TransType;
			PageModes mode = Settings.PageMode;
			var port = new TcpListener(IPAddress.Loopback, 0);
			port.Start();
			int portNumber = ((IPEndPoint)port.LocalEndpoint).Port;
			port.Stop();
			string project = Path.GetFullPath(Path.Combine(SourceFolder(), "..", "..", "stubs", "TranslationServer"));
			var server = Process.Start(new ProcessStartInfo("dotnet", $"run --project \"{project}\" -- {portNumber}") { RedirectStandardOutput = true });
			TextPage page = null;
			try {
				Task<string> started = server.StandardOutput.ReadLineAsync();
				Assert.True(started.Wait(120000), "the translation stand-in did not start");
				Settings.SystemLanguage = "de";
				Settings.TransType = TransTypes.Both;
				Settings.TranslationServiceURL = "http://127.0.0.1:" + portNumber;
				Licensing.SetLastUsedDateToYesterday();
				Assert.Equal(0, Licensing.TodaysTranslationCount);
				app.Run(async () => page = await OpenHsk1());
				Assert.Contains("Free translations for the next 10 sentences available", Screen(page));

				app.Run(async () => {
					Tap(All(page).OfType<Label>().First(l => Text(l).StartsWith("Tap to show")));
					await Until(() => Screen(page).Contains("[DE]"));
				});
				Assert.Contains("I am a student.\r\n-----\r\n[DE] 我是学生。", Screen(page));

				server.Kill(true);
				server.WaitForExit();
				app.Run(async () => {
					Tap(Picture(page, "next.png"));
					await Until(() => Screen(page).Contains("Tap to show"));
					Tap(All(page).OfType<Label>().First(l => Text(l).StartsWith("Tap to show")));
					await Until(() => Screen(page).Contains(Translation.TRANSLATION_ERROR));
					Tap(Picture(page, "previous.png"));
				});
				Settings.SystemLanguage = "en";
				Settings.TransType = TransTypes.NativeTranslation;
				app.Run(async () => Tap(All(page).OfType<Label>().First(l => Text(l).StartsWith("Tap to show"))));
				Assert.Contains("I am a student.", Screen(page));
			} finally {
				if (!server.HasExited)
					server.Kill(true);
				Settings.SystemLanguage = language;
				Settings.TransType = type;
				Settings.TranslationServiceURL = url;
				Settings.PageMode = mode;
				Close();
			}
		}

		/// <summary>
		/// Play speaks the sentence at the set speed, again at each tap; a sentence with a recording link goes to the
		/// media player at the recording speed, and with no network the player fails and play ends.
		/// In continue mode, leaving the page ends the speech.
		/// </summary>
		[Fact]
		public void PlaySpeaksSentenceAtSpeedOrPlaysRecording()
		{
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Settings.AudioSpeeds speed = Settings.GetAudioSpeed(1);
			PageModes mode = Settings.PageMode;
			(bool newAudio, bool askAudio, var answer) = (Settings.UseNewAudioMethod, Settings.AskAboutAudioNewMethod, app.AnswerAlert);
			TextPage page = null;
			try {
				Console.SetOut(output);
				Settings.SetAudioSpeed(1, Settings.AudioSpeeds.Fast);
				app.Run(async () => page = await OpenHsk1());
				app.Run(async () => Tap(Picture(page, "play.png")));
				Assert.Contains("speak: 我是学生。\n @0.75", output.ToString());
				app.Run(async () => {
					for (int tap = 0; tap < 2; tap++) {
						await Task.Delay(400); // the button takes no tap for 300 ms after one
						Tap(Picture(page, "play.png"));
					}
				});
				Assert.Equal(4, output.ToString().Split("speak: 我是学生。").Length);

				bool ended = false;
				app.Run(async () => {
					await Audio.PlaySentence(1, "http://127.0.0.1:9/001002.mp3", null, () => ended = true, page);
					await Until(() => ended);
				});
				Assert.Contains("HSK 1 Sentences/0001.mp3 @1.25", output.ToString());

				app.Run(async () => {
					page.SendAppearing();
					Tap(Picture(page, "sentencemode.png"));
				});
				app.Run(async () => {
					Tap(All(page).OfType<Label>().First(l => Text(l) == "Autoplay & continue to next sentence"));
					await Until(() => { HostPlatform.LayOut(app.App.MainPage); return Annotation.CurrSentenceIdx == 1; });
					HostPlatform.LayOut(app.App.MainPage);
					await Task.Delay(500);
					await Navigation.PopAsync();
					page.SendDisappearing();
					output.GetStringBuilder().Clear();
					await Task.Delay(2000);
					Annotation.SavedText.CurrPosCharIdx = 0;
					await Annotation.SavedText.Save();
				});
				Assert.DoesNotContain("speak:", output.ToString());

				int ends = 0; // "No" to the new speech: the old one plays, and play ends once
				Settings.AskAboutAudioNewMethod = true;
				app.AnswerAlert = alert => alert.Message != "Did you hear the spoken audio?";
				app.Run(async () => { await Audio.PlayText("我是学生。", () => ends++, page); await Task.Delay(1000); });
				Assert.Equal(1, ends);
			} finally {
				Console.SetOut(console);
				Settings.SetAudioSpeed(1, speed);
				(Settings.UseNewAudioMethod, Settings.AskAboutAudioNewMethod, app.AnswerAlert) = (newAudio, askAudio, answer);
				Settings.PageMode = mode;
				Close();
			}
		}

		/// <summary>
		/// The reading page menu's Vocab List shows the words the vocabulary filters let through,
		/// sorted by frequency or by HSK, and exports them to a .csv file; a text opened on a later page lists that page's words.
		/// </summary>
		[Fact]
		public void VocabListFiltersSortsAndExports()
		{
			PageModes mode = Settings.PageMode;
			VocabOptions options = Settings.VocabOptions;
			Func<AlertArguments, bool> answer = app.AnswerAlert;
			string saved = null;
			VocabPage vocab = null;
			object shown = null;
			List<string> Words() => ((IEnumerable<FormattedDictEntry>)All(vocab).OfType<ListView>().First().ItemsSource).Select(e => e.DictEntry.KeyTS).Where(k => k.Length > 1).ToList();
			async Task Loaded()
			{
				await Until(() => All(vocab).OfType<ListView>().FirstOrDefault()?.ItemsSource is object items && items != shown);
				shown = All(vocab).OfType<ListView>().First().ItemsSource;
			}
			try {
				Settings.VocabOptions = new VocabOptions { ByFreq = true, MaxFreq = 80, SortOrder = SortOrder.Frequency };
				app.AnswerAlert = alert => { saved = alert.Message; return true; };
				app.Run(async () => {
					TextPage page = await OpenHsk1();
					page.GetMenuItems(true).First(m => m.Text == "Vocab List").OnClicked();
					await Until(() => Navigation.NavigationStack.Last() is VocabPage);
					vocab = (VocabPage)Navigation.NavigationStack.Last();
					vocab.DescendantAdded += (sender, e) => HostPlatform.EnableTree(e.Element);
					HostPlatform.EnableTree(vocab);
					vocab.SendAppearing();
					await Loaded();
				});
				Assert.Equal(new[] { "下雨", "商店", "水果", "饭馆" }, Words());
				Assert.Equal(new[] { "一边A一边B", "一A好就B" }, TorlaDex.Model.Annotator.GrammarPatterns.GetGrammarPoints("他一边吃饭一边看书，一做好作业就去玩。", new List<MiniDictEntry>()).Select(g => g.Key));
				Assert.Contains("下雨", ((IEnumerable<FormattedDictEntry>)All(vocab).OfType<ListView>().First().ItemsSource).First(e => e.DictEntry.KeyTS == "下雨").Sentence);

				Settings.VocabOptions.IncludeNotInHSK = true;
				app.Run(async () => {
					All(vocab).OfType<Picker>().First(p => p.Items.Contains("frequency")).SelectedIndex = 2;
					await Loaded();
				});
				Assert.Equal(new[] { "下雨", "商店", "水果", "饭馆", "吃饭" }, Words());

				app.Run(async () => Tap(All(vocab).OfType<Label>().First(l => Text(l) == "Export")));
				app.Run(async () => Tap(All(vocab).OfType<Button>().First(b => b.Text == "Export to .csv (for Anki)")));
				string path = saved.Substring("The file was saved to ".Length);
				Assert.Contains("\n下雨,xià yŭ - to rain", File.ReadAllText(path));

				Settings.PageMode = PageModes.FullPage;
				app.Run(async () => {
					SavedText text = await SavedText.GetExistingOrCreateNew("Vocab test", string.Concat(Enumerable.Repeat("我们明天去图书馆看书。", 60)) + "周末我们坐飞机去爬山。");
					text.CurrPosCharIdx = 662;
					await text.Save();
					TextPage page = null;
					for (int opening = 0; opening < 2; opening++) { // reopened, it annotates only the pages it shows
						await Navigation.PopToRootAsync();
						page?.SendDisappearing();
						Annotation.SavedText = (await SavedText.GetList()).First(t => t.Title == "Vocab test");
						await Navigation.PushAsync(page = new TextPage());
						await Until(() => { HostPlatform.LayOut(app.App.MainPage); return All(page).OfType<HanziFramedLabel>().Any(); });
					}
					page.GetMenuItems(true).First(m => m.Text == "Vocab List").OnClicked();
					await Until(() => Navigation.NavigationStack.Last() is VocabPage);
					vocab = (VocabPage)Navigation.NavigationStack.Last();
					HostPlatform.EnableTree(vocab);
					vocab.SendAppearing();
					await Loaded();
				});
				Assert.Contains("爬山", Words());
			} finally {
				app.AnswerAlert = answer;
				Settings.VocabOptions = options;
				Settings.PageMode = mode;
				Close();
			}
		}
	}
}
