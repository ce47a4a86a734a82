/*
 * Holds app-wide state and helpers shared across pages: colors, storage paths, the character
 * dictionaries and the startup data load. The active dictionary is chosen by the
 * traditional/simplified setting. ReadData sets FinishedReadingData once its lists are ready, and
 * other code can wait on that flag with the condition-polling helpers. Background, timer and
 * main-thread helpers catch and log exceptions instead of letting them escape. It also gives
 * random-number utilities and restores store purchases into the licensing state.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using TorlaDex.UI.MainPageAndHelpers;
using TorlaDex.Model;
using TorlaDex.UI;
using TorlaDex.UI.CustomControls;
using Plugin.InAppBilling;
using System.Globalization;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;

namespace TorlaDex
{
	public static class Globals
	{
		public static readonly string SysLang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
		public const string StandardErrorMsg = "Sorry, something went wrong.\r\n If this happens repeatedly please restart the app.\r\nIf that doesn't help please delete and re-install or contact us at support@reader.example.";

		public static readonly Color DS_BLUE = Color.FromRgb (10, 79, 121);
		public static readonly Color LIGHT_BLUE = Color.FromRgb (71, 171, 247);
		public static ImageSource ImgRemove { get; set; } = "remove.png";

		//***************************************
		// BEWARE!!!
		//***************************************
		public static int LogLevel = 2; // NONE = 0;ERROR = 1;INFO = 2;DEBUG=3

		public static readonly CultureInfo CultureEN = new CultureInfo("en-US");
		public const bool RECREATE_DB = false;

		static IAudioPlayer _textToSpeechSentenceInst;

		public static string _dataPath;

		/// <summary>
		/// Routes to one of two dictionaries by the current script setting, so reads and writes
		/// always touch only the dictionary for the script active at that moment.
		/// </summary>
		public static MiniDictionary MiniDict
		{
			get { return Settings.Traditional ? MiniDictTrad : MiniDictSimpl; }
			set
			{
				if (Settings.Traditional) {
					MiniDictTrad = value;
				} else {
					MiniDictSimpl = value;
				}
			}
		}

		public static MiniDictionary MiniDictSimpl { get; set; }

		public static MiniDictionary MiniDictTrad { get; set; }

		public static CharAnalysisDict CharAnalysis { get; set; }

		/// <summary>
		/// Returns null unless an instance already exists or createIfNull asks for one to be
		/// resolved and cached.
		/// </summary>
		public static IAudioPlayer GetTextToSpeechSentenceInst(bool createIfNull = false)
		{
			if (_textToSpeechSentenceInst == null & createIfNull) _textToSpeechSentenceInst = DependencyService.Get<IAudioPlayer>();
			return _textToSpeechSentenceInst;
		}

#pragma warning disable CS0109 // Member does not hide an accessible member; new keyword is not required
		/// <summary>
		/// Android gets the tabbed page, and every other platform gets the local texts list as its
		/// main page.
		/// </summary>
		public static new Page GetMainPage()
#pragma warning restore CS0109 // Member does not hide an accessible member; new keyword is not required
		{
			if (UseTabbedMainPage) {
				return new DSMainTabbedPage();
			} else {
				return new LocalTextsPage(false);
			}
		}

		public static bool InDebugMode { get { return false; } }

		static bool _inPortaitMode = true;

		public static bool InPortraitMode 
		{ 
			get { return _inPortaitMode; }
			set { _inPortaitMode = value; }
		}

		public static bool InLandscapeMode => !InPortraitMode;

		public static ScreenOrientation Orientation => (InPortraitMode) ? ScreenOrientation.Portrait : ScreenOrientation.Landscape;

		/// <summary>
		/// Resolved once from the platform helper and cached in _dataPath, so later reads skip the
		/// service lookup.
		/// </summary>
		public static string DataPath
		{
			get
			{
				if (_dataPath == null) _dataPath = DependencyService.Get<IAssetsFileHelper>().GetAppDataFolder();
				return _dataPath;
			}
		}

		/// <summary>
		/// The folder is created on first use and checked again on every access, so callers can
		/// write into the returned path directly.
		/// </summary>
		public static string SavedTextsPath
		{
			get
			{
				var path = Path.Combine(DataPath, "Texts");
				if(!Directory.Exists(path)){
					Directory.CreateDirectory(path);
				}
				return path;
			}
		}

		public static string FeedTextsPath
		{
			get
			{
				var path = Path.Combine(DataPath, "FeedTexts");
				if (!Directory.Exists(path)){
					Directory.CreateDirectory(path);
				}
				return path;
			}
		}

		/// <summary>
		/// The download call is not awaited, so it may still be running when this method finishes.
		/// The four key lists are initialized one after another. FinishedReadingData becomes true
		/// only after known characters are read, so code waiting on it sees every list loaded.
		/// </summary>
		public static async Task ReadData()
		{
            // LogStart only returns a new Guid, and LogEnd does nothing with it, so the timing
            // calls have no effect.
            var g = PerformanceTools.LogStart(nameof(ReadData));
            MiniDict = new MiniDictionary();
            MiniDict.DownloadDictAsyncIfNecessary();
            CharAnalysis = new CharAnalysisDict();
            await KnownWordsList.DefInst.InitKeyList();
            await StarredSentsList.DefInst.InitKeyList();
            await StarredWordsList.DefInst.InitKeyList();
            await BlockedWordsList.DefInst.InitKeyList();
            Settings.ReadKnownChars();
            FinishedReadingData = true;
            PerformanceTools.LogEnd(g);
		}

		public static bool FinishedReadingData { get; private set; } = false;

		public static bool OnIOS => Device.OS == TargetPlatform.iOS;

		public static bool OnAndriod => Device.OS == TargetPlatform.Android;

		public static bool UseTabbedMainPage => OnAndriod;

		public static bool HSKSentencesUpdated { get; internal set; }

		public static bool AudioIsPlaying { get; set; } = false;

		public static bool DoShowUpdateMsg { get; internal set; } = false;

		public static bool IsBetaVersion { get; } = false;

		public static void DoNothing(params object[] whatever)
		{

		}

		/// <summary>
		/// Runs the action on a thread-pool task; exceptions are logged and never reach the caller.
		/// </summary>
		public static void StartAsync(Action a)
		{
			Task.Factory.StartNew(() =>
			{
				try
				{
					a();
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, callerName: nameof(StartAsync));
				}
			});
		}

		public static void StartDelayed(Action a, int delayMS = 1)
		{
			// The callback returns false so the timer fires once after delayMS rather than
			// repeating.
			Device.StartTimer(new TimeSpan(0, 0, 0, 0, delayMS), () =>
			{
				try
				{
					a();
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, callerName: nameof(StartDelayed));
				}
				return false;
			});
		}

		/// <summary>
		/// Polls the condition every 10 ms, then runs the action on a new task; the caller cannot
		/// await it.
		/// </summary>
		public static async void StartAsyncAfterConditionTrue(Func<bool> condition, Action a)
		{
			try
			{
				while (!condition())
				{
					await Task.Delay(10);
				}
				Task.Factory.StartNew(a);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, callerName: nameof(StartAsyncAfterConditionTrue));
			}
		}

		/// <summary>
		/// After each await the method resumes on the captured context, so when it is called from
		/// the UI thread the action also runs there.
		/// </summary>
		public static async Task StartOnMainThreadAfterConditionTrue(Func<bool> condition, Action a)
		{
			try
			{
				while (!condition())
				{
					await Task.Delay(10);
				}
				a();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, callerName: nameof(StartOnMainThreadAfterConditionTrue));
			}
		}


		public static async void StartAsyncOnMainThread(Action a, int delay = 10)
		{
			await Task.Delay(delay);
			Task.Factory.StartNew(() =>
				ThreadHelper.DoOnMainThread(a)
			);
		}

		public static int GetRandomInt(int max, params int[] excludedNumbers)
		{
			return GetRandomInt(max, excludedNumbers.ToList());
		}

		public static List<int> GetRandomizedList(int max)
		{
			// Range starts at 0 with max + 1 items: max 4 gives 0,1,2,3,4 before Shuffle reorders
			// them.
			var nbs = Enumerable.Range(0, max + 1).ToList();
			nbs.Shuffle();
			return nbs;
		}

		public static bool GetRandomBool()
		{
			// GetRandomInt(1) yields 0 or 1, so each outcome maps to one bool.
			return GetRandomInt(1) == 0;
		}

		/// <summary>
		/// Draws up to 500 random values in 0..max, inclusive, and waits 1 ms after each excluded
		/// hit. If every draw is excluded, it scans upward from 0 for the first allowed value.
		/// Example: max 3 with 0, 1 and 2 excluded returns 3. If all values are excluded, it
		/// returns 0.
		/// </summary>
		public static int GetRandomInt(int max, List<int> excludedNumbers = null)
		{
			var attempts = 0;
			while (attempts < 500) {
				var nb = new Random().Next(max + 1);
				if (excludedNumbers == null || !excludedNumbers.Contains(nb)) return nb;
				attempts++;
				Thread.Sleep(1);
			}
			for (attempts = 0; attempts <= max; attempts++) {
				if (!excludedNumbers.Contains(attempts)) return attempts;
			}
			return 0;
		}

		public static async Task<bool> RealIsPremiumVersion()
		{
			return false;
		}

		public static async Task RestorePurchases()
		{
			// Returns at once on iOS, where no store calls are made.
			if (OnIOS) return;
			try
			{
				var connected = await CrossInAppBilling.Current.ConnectAsync(ItemType.InAppPurchase);

				// Subscriptions and one-time purchases each have their own try, so a failure in
				// one does not stop the other.
				if (connected)
				{
					//check purchases
					try
					{
						var subscriptions = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
						if(subscriptions != null){							
						    // An empty subscription list revokes the monthly module; otherwise
						    // only the first subscription returned is saved.
						    if (subscriptions.Count() == 0){
						       Licensing.RevokePurchase(Modules.Monthly);
						    }else{
						        var sub = new PurchaseInfos(subscriptions.First());
						        sub.SavePurchase();
						    }
						}
					}
					catch (Exception e)
					{
						Logger.LogException("IsPremiumVersion Subscription Error", e);
					}

					// When premium is disabled, one-time purchases are not restored at all.
					if (Licensing.DisablePremium) return;

					try
					{
						var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
						if (purchases != null && purchases.Count() > 0) {							
							// Null entries are skipped; each other purchase is saved on its own.
							foreach (var p in purchases) {
								if (p != null) {
									var purch = new PurchaseInfos(p);
									purch.SavePurchase();
								}
							}
						}
					}
					catch (Exception e)
					{
						Logger.LogException("IsPremiumVersion Purchases Error", e);
					}

				}
			}
			catch (Exception e)
			{
				Logger.LogException("IsPremiumVersion Error", e);
			}
		}

		public static StackLayout GetReadingMaterialsTextMsg(Func<string, Task> onTextOpened, bool showLinks)
		{
			var msgStack = new StackLayout();
			msgStack.BackgroundColor = Settings.BackgroundColor;
			// With showLinks false the stack has only its background color and no children.
			if (showLinks) {
				msgStack.Children.Add(new PELMETRALabel (" "));
				msgStack.Children.Add(new PELMETRALabel ("You can read any text you like - simply copy it to the clipboard and open DuShu."));
				msgStack.Children.Add(new PELMETRALabel("The following websites contain lots of free reading materials for beginners and intermediate learners:"));

				msgStack.Children.Add(new PELMETRASimpleLinkLabel (new Uri ("http://cslpod.com")));
				msgStack.Children.Add(new PELMETRASimpleLinkLabel (new Uri ("http://chinesereadingpractice.com")));
				msgStack.Children.Add(new PELMETRASimpleLinkLabel (new Uri ("http://mychinesereading.com")));
				msgStack.Children.Add(new PELMETRALabel (" "));
				msgStack.Children.Add(new PELMETRALabel ("Advanced learners may want to try"));
				msgStack.Children.Add(new PELMETRASimpleLinkLabel (new Uri ("http://www.kanunu8.com/")));
				msgStack.Children.Add (new PELMETRALabel ("for books or"));
				msgStack.Children.Add (new PELMETRASimpleLinkLabel(new Uri("https://cn.nytimes.com/")));
				msgStack.Children.Add (new PELMETRALabel ("for newspaper articles"));
				msgStack.Children.Add(new PELMETRALabel(" "));
				msgStack.Children.Add (new PELMETRALabel ("Also check out this article"));
				msgStack.Children.Add (new PELMETRASimpleLinkLabel(new Uri("http://www.hackingchinese.com/the-10-best-free-reading-resource-collections-for-learning-chinese/")));
			}
			return msgStack;
		}

		public static string GetKeyForList(string keyTrad, string keySimpl){
			// If the user is showing simplified chinese, we can use the simplified sentences as a key
			// as it doesn't contain combined forms of characters
			// Only for characters, not sentences!
			if(Settings.Simplified && keySimpl.Length == 1)return keySimpl;
			// Example: with simplified shown, a one-character key returns the simplified form,
			// while a two-character key falls through to the traditional one.
			return keyTrad;
		}
	}
}
