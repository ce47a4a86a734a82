/*
 * Holds the app's user preferences and device-derived values as static properties, most of which
 * read and write a named entry through the Load and Save overloads at the end. Those overloads
 * keep every entry in the in-memory values dictionary and mirror writes to CrossSettings, so after
 * the first read of a name the cached value is returned without going back to the platform store.
 * Enumerations are stored as their int values, and the vocab options, purchase info and feed list
 * are stored as JSON strings with their own cached fields. It also keeps the set of known
 * characters as a string, reads and writes per-font-size character width files, and picks the
 * culture used to write those width numbers.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Settings;
using XLabs.Ioc;
using XLabs.Platform.Device;
using System.Linq;
using Newtonsoft.Json;
using TorlaDex.UI.VocabListAndHelpers;
using RSSFeed = TorlaDex.UI.MainPageAndHelpers.RSSFeed;
using TorlaDex.Model;

namespace TorlaDex
{
    /// <summary>
    /// Static with no initialisation call, so every property works on the shared values cache at
    /// once, but KnownChars and DoubleSerializationCulture stay null until ReadKnownChars and
    /// InitParsingCulture have run.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Inclusive bounds applied by the HanziFontSize and PinyinFontSize getters; stored values
        /// outside them are clamped when read, not rejected when written.
        /// </summary>
        public const int MIN_HANZI_SIZE = 20;
        public const int MAX_HANZI_SIZE = 40;
        public const int MIN_PINYIN_SIZE = 12;
        public const int MAX_PINYIN_SIZE = 22;

        public static string Language => "Chinese";
        public static bool Cantonese => false;

        /// <summary>
        /// Derived from the platform flag with no setter, so it cannot be stored or changed here.
        /// </summary>
        public static bool AllowPinningMenuItems => Globals.OnAndriod;

        public static string DeviceID
        {
            get
            {
                // An empty stored value counts as unset: a new GUID is generated, suffixed with
                // the resolved device name when that succeeds, and saved so every later read
                // returns the same ID.
                string val = Settings.Load("DeviceID", "");
                if (val == "") //Should only the first time if not set
                {
                    try
                    {
                        val = Guid.NewGuid().ToString() + "_" + Resolver.Resolve<IDevice>().Name;
                    }
                    catch (Exception e) //For Windws Universal
                    {
                        // If resolving the device throws, the ID is the bare GUID without a name
                        // suffix.
                        val = Guid.NewGuid().ToString();
                    }
                    Settings.Save("DeviceID", val);
                }
                return val;
            }
        }

        /// <summary>
        /// Caches the large-screen decision for the rest of the process; null means it has not been
        /// computed yet.
        /// </summary>
        static bool? _isLargeScreenTmp;

        public static bool NoAnimations
        {
            // True if any of three things disables animations: the in-memory override, the OS
            // setting or the stored ShowAnimations preference. The setter only changes the
            // override, so setting false cannot turn animations back on when the OS or the
            // preference has them off.
            get { return noAnimations || !OsDepHelpers.AreAnimationsEnabled() ||
                       !Settings.ShowAnimations; }
            set { noAnimations = value; }
        }

        public static bool IsLargeScreenTmp
        {
            get
            {
                // Computed on first read and never again, so a later rotation or resize in the
                // same run does not change the answer.
                if (!_isLargeScreenTmp.HasValue)
                {
                    var device = Resolver.Resolve<IDevice>();
                    if (device != null)
                    {
                        // A device screen over 9 inches counts as large.
                        _isLargeScreenTmp = device.Display.ScreenSizeInches() > 9;
                    }
                    else
                    {
                        // Without a resolved device, the larger stored page dimension decides:
                        // 1024 by 768 gives 1024 > 800, so large. Both page sizes read -1 until
                        // saved, so if neither is stored yet the result is false and stays cached
                        // as false.
                        _isLargeScreenTmp = Math.Max(Settings.PageHeight, Settings.PageWidth) > 800;
                    }
                }

                return _isLargeScreenTmp.Value;
            }
        }

        public static bool DictEntriesCanBeExpanded => Globals.OnAndriod;

        /// <summary>
        /// Each flag compares the stored PageMode with one value, so at most one of these four is
        /// true at a time.
        /// </summary>
        public static bool FullPageMode => Settings.PageMode == PageModes.FullPage;
        public static bool SentencePageMode => Settings.PageMode == PageModes.Sentence;
        public static bool AutoPlayMode => Settings.PageMode == PageModes.AutoPlay;
        public static bool ContinueMode => Settings.PageMode == PageModes.Continue;

        /// <summary>
        /// The dictionary stays visible only in full-page mode on a large screen.
        /// </summary>
        public static bool DictAlwaysVisibleMode => FullPageMode && IsLargeScreenTmp;

        public static string AppName => "DuShu - Read & Learn Chinese";
        public static readonly bool ShowFlashcards = true;
        private static bool noAnimations = false;
        /// <summary>
        /// Plain static field that is not persisted; changes last only for the current run.
        /// </summary>
        public static double YOffsetPortraitMode = 5;
        /// <summary>
        /// Fallback for Feeds when nothing is stored or the stored JSON cannot be read; in that
        /// fallback Feeds returns this same list instance, not a copy.
        /// </summary>
        public static readonly List<RSSFeed.FeedInfo> DefaultFeeds = new List<RSSFeed.FeedInfo>
        {
            new RSSFeed.FeedInfo("http://www.imandarinpod.com/hoola/index.php/feed?view=feed&format=raw&feed_id=1", "iMandarinPod", "http://www.imandarinpod.com"),
            new RSSFeed.FeedInfo("http://feeds.feedburner.com/JustLearnChinese", "Just Learn Chinese"),
            new RSSFeed.FeedInfo("https://www.slow-chinese.com/?feed=podcast", "Slow Chinese", "https://www.slow-chinese.com") ,
            new RSSFeed.FeedInfo("http://lulaoshichinese.podomatic.com/rss2.xml", "听故事学中文")
        };

        public static PageModes PageMode
        {
            // Stored as the enum's int value; an unset entry reads as FullPage.
            get => (PageModes)Load("PageMode", (int)PageModes.FullPage);
            set { Save("PageMode", (int)value); }
        }

        //In portait mode, the width is set by user
        //In landcape mode, the width is directly proportional to the height.
        public static double PageWidth
        {
            // Chooses the portrait or landscape entry by the current orientation, so the same
            // assignment writes a different key depending on how the device is held at that
            // moment.
            get => Globals.InPortraitMode ? PageWidthPortrait : PageWidthLandscape;
            set { if (Globals.InPortraitMode) PageWidthPortrait = value; else PageWidthLandscape = value; }
        }

        public static double PageWidthPortrait
        {
            // Returns -1.0 until a width has been saved, so callers need to treat negative values
            // as unset.
            get => Load("PageWidthPortrait", -1.0);
            set { Save("PageWidthPortrait", value); }
        }

        public static double PageWidthLandscape
        {
            get => Load("PageWidthLandscape", -1.0);
            set { Save("PageWidthLandscape", value); }
        }

        public static double GetPageTextPartWidth() => GetPageTextPartWidth(Settings.PageMode, Globals.Orientation);

        /// <summary>
        /// Width available for text. With a stored page width of 1000: landscape with a non-default
        /// mode gives 500 because the settings bar takes half; otherwise a large screen gives 600
        /// and a small screen the full 1000.
        /// </summary>
        public static double GetPageTextPartWidth(PageModes mode, ScreenOrientation orientation)
        {
            // Only the enum's default (zero) value counts as having no settings bar.
            var hasSettingsBar = mode != default(PageModes);
            var isLandscape = orientation == ScreenOrientation.Landscape;
            // Reads the stored width for the requested orientation rather than PageWidth, so
            // callers can ask about an orientation that is not the current one.
            var pageWidth = isLandscape ? PageWidthLandscape : PageWidthPortrait;

            if (hasSettingsBar && isLandscape) return pageWidth / 2;
            else return !IsLargeScreenTmp ? pageWidth : pageWidth * 0.6;
        }

        /// <summary>
        /// Only large screens in portrait get a left offset of one fifth of the text width: a
        /// 600-wide text part gives 120.
        /// </summary>
        public static double XOffset =>
            IsLargeScreenTmp && Globals.InPortraitMode ? GetPageTextPartWidth() * 0.20 : 0;

        //In portait mode, the width is set by user
        //In landcape mode, the width is directly proportional to the height.
        public static double PageHeight
        {
            // Same portrait/landscape routing as PageWidth, with -1.0 meaning unset for each
            // entry.
            get => Globals.InPortraitMode ? PageHeightPortrait : PageHeightLandscape;
            set { if (Globals.InPortraitMode) PageHeightPortrait = value; else PageHeightLandscape = value; }
        }

        public static double PageHeightPortrait
        {
            get => Load("PageHeightPortrait", -1.0);
            set { Save("PageHeightPortrait", value); }
        }

        public static double PageHeightLandscape
        {
            get => Load("PageHeightLandscape", -1.0);
            set { Save("PageHeightLandscape", value); }
        }

        public static bool ShowAlternateCharset
        {
            get => Load("ShowAlternateCharset", false);
            set { Save("ShowAlternateCharset", value); }
        }

        public static ShowPinyinOptions ShowPinyin
        {
            // Unset reads as UnkownChars.
            get => (ShowPinyinOptions)Load("ShowPinyin", (int)ShowPinyinOptions.UnkownChars);
            set { Save("ShowPinyin", (int)value); }
        }


        public enum AudioDialects
        {
            MandarinMainland,
            MandarinTaiwan,
            Cantonese,
        };

        public static AudioDialects AudioDialect
        {
            // The dialect also gates UseMP3Audio, which requires MandarinMainland.
            get => (AudioDialects)Load("AudioDialect", (int)AudioDialects.MandarinMainland);
            set { Save("AudioDialect", (int)value); }
        }

        public static string Culture
        {
            get => Load("Culture", "");
            set { Save("Culture", value); }
        }

        public static string LastLog
        {
            get => Load("LastLog", "none");
            set { Save("LastLog", value); }
        }

        //! Vocab properties

        public static VocabOptions _vocabOptions;
        public static VocabOptions VocabOptions
        {
            get
            {
                // Once loaded, every reader shares this one object; changes made to it are saved
                // only when the property is assigned again, since only the setter calls Save.
                if (_vocabOptions != null) return _vocabOptions;
                try
                {
                    // The defaults are serialized so they can serve as the Load fallback, which
                    // means an unset entry deserializes to a fresh copy of the defaults.
                    var defaultProps = JsonConvert.SerializeObject(VocabOptions.GetDefault());
                    _vocabOptions = JsonConvert.DeserializeObject<VocabOptions>(Load("VocabOptions", defaultProps));
                    return _vocabOptions;
                }
                catch (Exception e)
                {
                    // After a JSON failure the cache stays null, so each later read retries the
                    // stored text and returns a new default object.
                    Logger.LogException(e, Logger.LogType.Error, "VocabOptions");
                    return VocabOptions.GetDefault();
                }
            }
            set
            {
                _vocabOptions = value;
                var val = JsonConvert.SerializeObject(value);
                Save("VocabOptions", val);
            }
        }

        //! Purchase info
        public static PurchaseInfos _purchaseInfos;

        public static PurchaseInfos PurchaseInfo
        {
            get
            {
                if (_purchaseInfos != null) return _purchaseInfos;
                try
                {
                    var xml = Load("PurchaseInfo", "");

                    // An empty stored string means nothing has been saved, and the getter then
                    // returns null, so callers must handle null.
                    if (!string.IsNullOrEmpty(xml))
                    {
                        _purchaseInfos = JsonConvert.DeserializeObject<PurchaseInfos>(xml);
                        return _purchaseInfos;
                    }
                    else return null;
                }
                catch (Exception e)
                {
                    // A deserialization failure also yields null and leaves the cache empty, so
                    // the next read tries again.
                    Logger.LogException(e, Logger.LogType.Error, "PurchaseInfo");
                    return null;
                }
            }
            set
            {
                try
                {
                    // The cache is assigned before serializing, so reads in this run see the new
                    // value even when saving fails and is only logged.
                    _purchaseInfos = value;
                    var val = JsonConvert.SerializeObject(value);
                    Save("PurchaseInfo", val);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "PurchaseInfo");
                }
            }
        }

        public static List<RSSFeed.FeedInfo> _feeds = default;

        public static List<RSSFeed.FeedInfo> Feeds
        {
            get
            {
                // The default of a list reference is null, so this only checks whether feeds were
                // already loaded in this run.
                if (_feeds != default) return _feeds;
                try
                {
                    // Serializing DefaultFeeds gives the Load fallback, so an unset entry
                    // deserializes to a copy of the defaults rather than the DefaultFeeds
                    // instance.
                    var tmp = JsonConvert.SerializeObject(DefaultFeeds);
                    string val = Load("Feeds", tmp);
                    try
                    {
                        _feeds = JsonConvert.DeserializeObject<List<RSSFeed.FeedInfo>>(val);
                        return _feeds;
                    }
                    catch (Exception e)
                    {
                        // Both failure paths return the DefaultFeeds instance without caching it,
                        // so later reads retry the stored JSON.
                        Logger.LogException(e, Logger.LogType.Error, "Feeds");
                        return DefaultFeeds;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "Feeds");
                    return DefaultFeeds;
                }
            }
            set
            {
                // Saves the whole list as JSON; changes made to the list returned by the getter
                // are not saved until the list is assigned back.
                _feeds = value;
                var xml = JsonConvert.SerializeObject(value);
                Save("Feeds", xml);
            }
        }

        public static event EventHandler OnDBInitialized;
        public static bool DBInitialized
        {
            get => Load("DBInitialized", false);
            set
            {
                // Subscribers are notified only when setting true, and before Save runs, so a
                // handler that reads DBInitialized still sees the previous value.
                if (value)
                    OnDBInitialized?.Invoke(null, new EventArgs());
                Save("DBInitialized", value);
            }
        }

        public static bool FlipToolbarControls
        {
            get => Load("FlipToolbarControls", false);
            set { Save("FlipToolbarControls", value); }
        }

        public static bool FlipPagesOnTap
        {
            get => Load("FlipPagesOnTap", true);
            set { Save("FlipPagesOnTap", value); }
        }

        public static bool ShowAnimations
        {
            get => Load("ShowAnimations", true);
            set { Save("ShowAnimations", value); }
        }

        public static string SystemLanguageEnName
        {
            get
            {
                try
                {
                    // Each line is tab-separated: the second column is matched against
                    // SystemLanguage and the first column of the matching line is returned.
                    var lines = AssetFile.ReadLines("GTLanguages.txt");
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // A line without a tab makes index 1 throw; the catch logs it and the
                        // search stops there, falling back to the code itself.
                        var tmp1 = lines[i].Split('\t', StringSplitOptions.None)[0];
                        if (lines[i].Split('\t', StringSplitOptions.None)[1] == SystemLanguage)
                        { return tmp1; }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e, Logger.LogType.Error, "SystemLanguageEnName");
                }

                // Reached when no line matches or the file cannot be read, returning the bare code
                // such as "de".
                return SystemLanguage;
            }
        }

        public static string SystemLanguageName
        {
            get
            {
                try
                {
                    // Builds a CultureInfo from the stored code to get the language's own name; a
                    // code it cannot build throws and falls back to the English-name lookup, which
                    // may itself return the code.
                    return new System.Globalization.CultureInfo(SystemLanguage).NativeName;
                }
                catch (Exception e)
                {
                    Logger.Log(e, Logger.LogType.Error, "SystemLanguageName");
                    return SystemLanguageEnName;
                }
            }
        }

        public static string SystemLanguage
        {
            // Unset reads as the current culture's two-letter code; Load caches that default, so
            // it reflects the device language at the first read of each run.
            get => Load("SystemLanguage", System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            set { Save("SystemLanguage", value); }
        }

        public static string TranslationServiceURL
        {
            get => Load("TranslationServiceURL", "https://translate.googleapis.com");
            set { Save("TranslationServiceURL", value); }
        }

        /// <summary>
        /// True only when translation is on, the language is not English, detail is Simple and the
        /// mini dictionary has translations for that language; a null Globals.MiniDict makes the
        /// last check pass.
        /// </summary>
        public static bool ShowNonEngDictTrans =>
            TransType != TransTypes.NoTranslation && SystemLanguage != "en" &&
            TransDetail == TransDetails.Simple && (Globals.MiniDict?.TransLangs.ContainsKey(SystemLanguage) ?? true);

        public static bool ShowNonEngTrans => TransType != TransTypes.NoTranslation && SystemLanguage != "en";

        public static TransTypes TransType
        {
            get => (TransTypes)Load("TransType", (int)TransTypes.NativeTranslation);
            set { Save("TransType", (int)value); }
        }

        public static TransDetails TransDetail
        {
            get => (TransDetails)Load("TransDetail", (int)TransDetails.Simple);
            set { Save("TransDetail", (int)value); }
        }

        /// <summary>
        /// Requires both the stored opt-in and the per-run flag; LogUsageDataThisSession lives only
        /// in memory and starts true each run.
        /// </summary>
        public static bool DoLogUsageData => LogUsageDataSetting && LogUsageDataThisSession;

        public static bool LogUsageDataThisSession { get; set; } = true;

        public static bool LogUsageDataSetting
        {
            get => Load("LogUsageDataSetting", true);
            set { Save("LogUsageDataSetting", value); }
        }

        public static bool ShowRSSDisclaimer
        {
            get => Load("ShowRSSDisclaimer", true);
            set { Save("ShowRSSDisclaimer", value); }
        }

        public static bool ShowStories
        {
            // The unset default follows DeveloperOrDebug, but Load caches that default on first
            // read, so changing developer mode later in the same run does not change this result
            // unless a value is saved.
            get => Load("ShowStories", DeveloperOrDebug);
            set { Save("ShowStories", value); }
        }

        public static bool AccRecentlyIsExpanded
        {
            get => Load("AccRecentlyIsExpanded", false);
            set { Save("AccRecentlyIsExpanded", value); }
        }

        public static bool AccRecommendationsIsExpanded
        {
            get => Load("AccRecommendationsIsExpanded", true);
            set { Save("AccRecommendationsIsExpanded", value); }
        }

        public static bool AccUserTextsIsExpanded
        {
            get => Load("AccUserTextsIsExpanded", false);
            set { Save("AccUserTextsIsExpanded", value); }
        }

        public static bool AccHSKSentsIsExpanded
        {
            get => Load("AccHSKSentsIsExpanded", false);
            set { Save("AccHSKSentsIsExpanded", value); }
        }

        public static bool AccStoriesIsExpanded
        {
            get => Load("AccStoriesIsExpanded", false);
            set { Save("AccStoriesIsExpanded", value); }
        }

        public static bool AccAllTextsIsExpanded
        {
            get => Load("AccAllTextsIsExpanded", false);
            set { Save("AccAllTextsIsExpanded", value); }
        }

        public static bool ShowRSSFeeds
        {
            get => Load("ShowRSSFeeds", true);
            set { Save("ShowRSSFeeds", value); }
        }

        public static bool DeveloperOrDebug => DeveloperMode || Globals.InDebugMode;

        public static bool DeveloperMode
        {
            get => Load("DeveloperMode", false);
            set { Save("DeveloperMode", value); }
        }

        public static Guid UserGUID
        {
            // An unset entry yields a new GUID string that Load caches in values, so reads within
            // one run agree; only the setter calls Save.
            get => Guid.Parse(Load("UserGUID", Guid.NewGuid().ToString()));
            set { Save("UserGUID", value.ToString()); }
        }

        public static double PinyinHeight
        {
            // Zero when pinyin is hidden; otherwise the height stored for the current pinyin size,
            // under a key such as PinyinHeight22, but never below 25, so the unset default of 15
            // reads as 25.
            get => ShowPinyin == ShowPinyinOptions.Never ? 0 :
                   Math.Max(Load("PinyinHeight" + Settings.PinyinFontSize.ToString(), 15.0), 25.0);
            set { Save("PinyinHeight" + Settings.PinyinFontSize.ToString(), value); }
        }

        public static double HanziHeight
        {
            // Keyed by the current hanzi font size, so each size keeps its own measured height;
            // unset reads as 25.
            get => Settings.Load("HanziHeight" + Settings.HanziFontSize.ToString(), 25.0);
            set { Save("HanziHeight" + Settings.HanziFontSize.ToString(), value); }
        }

        /// <summary>
        /// Sum of both rows; with pinyin hidden it equals HanziHeight.
        /// </summary>
        public static double LineHeight => HanziHeight + PinyinHeight;

        public static bool ShowUnderlines
        {
            get => Load("ShowUnderlines", true);
            set { Save("ShowUnderlines", value); }
        }

        public static bool ShowTranslation
        {
            get => Load("ShowTranslation", true);
            set { Save("ShowTranslation", value); }
        }

        //ToneColor
        public static bool ToneColor
        {
            // When unset, the default is computed from the two specific tone colour settings as
            // they read at that moment.
            get => Load("ToneColor", ToneColorHanzi || ToneColorPinyin);
            set { Save("ToneColor", value); }
        }

        //Tone colored Hanzi
        public static bool ToneColorHanzi
        {
            get => Load("ToneColorHanzi", true);
            set { Save("ToneColorHanzi", value); }
        }

        //Tone colored Pinyin
        public static bool ToneColorPinyin
        {
            get => Load("ToneColorPinyin", true);
            set { Save("ToneColorPinyin", value); }
        }

        public static bool UseGoogleTrans
        {
            get => Load("UseGoogleTrans", true);
            set { Save("UseGoogleTrans", value); }
        }

        public static bool AnnotateDuoYinCi
        {
            get => Load("AnnotateDuoYinCi", true);
            set { Save("AnnotateDuoYinCi", value); }
        }

        public static int HanziFontSize
        {
            get
            {
                // Clamped into [MIN_HANZI_SIZE, MAX_HANZI_SIZE] on every read: a stored 50 reads
                // as 40 and a stored 10 as 20; the unset default 25 is already inside.
                int hanziFontSize = Load("HanziFontSize", 25);

                if (hanziFontSize > MAX_HANZI_SIZE)
                {
                    hanziFontSize = MAX_HANZI_SIZE;
                }

                if (hanziFontSize < MIN_HANZI_SIZE)
                {
                    hanziFontSize = MIN_HANZI_SIZE;
                }

                return hanziFontSize;
                
            }
            // Saves without clamping, so the stored value can differ from what the getter returns.
            set { Save("HanziFontSize", value); }
        }

        public static int PinyinFontSize
        {
            get
            {
                // Same clamp into [12, 22]: the unset default 25 is above MAX_PINYIN_SIZE and
                // reads as 22.
                int pinyinFontSize = Load("PinyinFontSize", 25);

                if (pinyinFontSize > MAX_PINYIN_SIZE)
                {
                    pinyinFontSize = MAX_PINYIN_SIZE;
                }

                if (pinyinFontSize < MIN_PINYIN_SIZE)
                {
                    pinyinFontSize = MIN_PINYIN_SIZE;
                }

                return pinyinFontSize;
            }
            set { Save("PinyinFontSize", value); }
        }


        /// <summary>
        /// Holds whatever was assigned through the DarkMode setter; it is consulted only when
        /// DarkModeSetting is System and is never persisted.
        /// </summary>
        private static bool _darkMode;
        public static bool DarkMode
        {
            get
            {
                // An explicit Dark or Light choice overrides the assigned value.
                if (DarkModeSetting == DarkModes.System)
                    return _darkMode;
                else if (DarkModeSetting == DarkModes.Dark)
                    return true;
                else
                    return false;
            }
            set { _darkMode = value; }
        }

        public enum DarkModes
        {
            System,
            Dark,
            Light,
        }

        public static DarkModes DarkModeSetting
        {
            get => (DarkModes)Load("DarkModeSetting", (int)DarkModes.System);
            set { Save("DarkModeSetting", (int)value); }
        }

        public static string ColorScheme
        {
            get => Load("ColorScheme", "MDBG");
            set { Save("ColorScheme", value); }
        }

        public static bool HideUselessDictEntries
        {
            get => Load("HideUselessDictEntries", true);
            set { Save("HideUselessDictEntries", value); }
        }

        public static bool ShowSimplAndTradInDictionary
        {
            get => Load("ShowSimplAndTradInDictionary", false);
            set { Save("ShowSimplAndTradInDictionary", value); }
        }

        public static bool Traditional
        {
            get => Load("Traditional", false);
            set { Save("Traditional", value); }
        }

        /// <summary>
        /// Maps the two stored flags to four cases: Traditional false with
        /// ShowSimplAndTradInDictionary true gives SimplBoth, and both true gives TradBoth.
        /// </summary>
        public static TradSimpl SimplTrad => !Traditional
            ? (!ShowSimplAndTradInDictionary ? TradSimpl.SimplOnly : TradSimpl.SimplBoth)
            : (!ShowSimplAndTradInDictionary ? TradSimpl.TradOnly : TradSimpl.TradBoth);

        /// <summary>
        /// Simplified follows the Traditional flag alone; SimplInDict and TradInDict are true for
        /// their own script and for either Both case, so SimplBoth makes both true.
        /// </summary>
        public static bool Simplified => SimplTrad == TradSimpl.SimplOnly || SimplTrad == TradSimpl.SimplBoth;
        public static bool SimplInDict => (SimplTrad != TradSimpl.TradOnly);
        public static bool TradInDict => (SimplTrad != TradSimpl.SimplOnly);

        public enum TutorialMessages
        {
            Never,
            Once,
            Twice,
            Three,
            Four,
            Five,
            Always,
        }

        public static TutorialMessages ShowTutorialMessages
        {
            // Stored as int; unset reads as Three.
            get => (TutorialMessages)Load("ShowTutorialMessages", (int)TutorialMessages.Three);
            set { Save("ShowTutorialMessages", (int)value); }
        }

        public static bool ShowFCTutorial
        {
            get => Load("ShowFCTutorial", true);
            set { Save("ShowFCTutorial", value); }
        }

        public static bool ShowExercisesTutorial
        {
            get => Load("ShowExercisesTutorial", true);
            set { Save("ShowExercisesTutorial", value); }
        }
      
        public static bool UseNewAudioMethod
        {
            get => Load("UseNewAudioMethod", true);
            set { Save("UseNewAudioMethod", value); }
        }

        public static bool AskAboutAudioNewMethod
        {
            // The unset default depends on the platform, true only where Globals.OnAndriod is.
            get => Load("AskAboutAudioNewMethod", Globals.OnAndriod);
            set { Save("AskAboutAudioNewMethod", value); }
        }

        public static bool UseMP3WhereAvailable
        {
            get => Load("UseMP3WhereAvailable", true);
            set { Save("UseMP3WhereAvailable", value); }
        }

        public static bool DownloadMP3s => true;

        /// <summary>
        /// Appends /mp3s to the platform's external files directory.
        /// </summary>
        public static string MP3FilesPath => OsDepHelpers.GetExternalFilesDir() + "/mp3s";

        /// <summary>
        /// MP3 audio is used only for the mainland Mandarin dialect and only when
        /// UseMP3WhereAvailable is on.
        /// </summary>
        public static bool UseMP3Audio => AudioDialect == AudioDialects.MandarinMainland && UseMP3WhereAvailable;

        public enum AudioModes
        {
            Once,
            Twice,
            SlowFast,
            FastSlow,
            FastSlowFast,
        }

        public static AudioModes AudioMode
        {
            get => (AudioModes)Load("AudioMode", (int)AudioModes.Once);
            set { Save("AudioMode", (int)value); }
        }

        public enum AudioSpeeds
        {
            Slow,
            Medium,
            Fast,
            Native,
        }

        //Only for the Learn page with Twice mode on
        public static AudioSpeeds AudioSpeedTemp { get; set; }

        public static AudioSpeeds AudioSpeed
        {
            get => (AudioSpeeds)Load("AudioSpeed", (int)AudioSpeeds.Slow);
            set { Save("AudioSpeed", (int)value); }
        }

        /// <summary>
        /// Maps indexes 1 to 3 onto the three stored speed entries and throws for any other index;
        /// SetAudioSpeed uses the same mapping.
        /// </summary>
        public static AudioSpeeds GetAudioSpeed(int idx)
        {
            if (idx == 1) return AudioSpeed1;
            else if (idx == 2) return AudioSpeed2;
            else if (idx == 3) return AudioSpeed3;
            else throw new Exception("GetAudioSpeed invalid index");
        }

        public static void SetAudioSpeed(int idx, AudioSpeeds value)
        {
            if (idx == 1) AudioSpeed1 = value;
            else if (idx == 2) AudioSpeed2 = value;
            else if (idx == 3) AudioSpeed3 = value;
            else throw new Exception("GetAudioSpeed invalid index");
        }

        public static AudioSpeeds AudioSpeed1
        {
            get => (AudioSpeeds)Load("AudioSpeed1", (int)AudioSpeeds.Medium);
            set { Save("AudioSpeed1", (int)value); }
        }

        public static AudioSpeeds AudioSpeed2
        {
            get => (AudioSpeeds)Load("AudioSpeed2", (int)AudioSpeeds.Medium);
            set { Save("AudioSpeed2", (int)value); }
        }

        public static AudioSpeeds AudioSpeed3
        {
            get => (AudioSpeeds)Load("AudioSpeed3", (int)AudioSpeeds.Medium);
            set { Save("AudioSpeed3", (int)value); }
        }

        public static int AudioPlayCnt
        {
            get => Load("AudioPlayCnt", 1);
            set { Save("AudioPlayCnt", value); }
        }

        /// <summary>
        /// Resolves the speed stored at index 1 to 3 and converts it; the MP3 variant adds 0.5 to
        /// the result, so Slow becomes 0.75 and Native 1.5.
        /// </summary>
        public static float GetAudioSpeedVal(int idx) =>
            GetAudioSpeedVal(GetAudioSpeed(idx));

        //for MP3s
        public static float GetAudioSpeedValForMP3(int idx) =>
            GetAudioSpeedVal(GetAudioSpeed(idx)) + 0.5f;

        /// <summary>
        /// Slow, Medium, Fast and Native map to 0.25, 0.5, 0.75 and 1.0; any other value, such as
        /// an out-of-range int cast from storage, falls back to 0.5.
        /// </summary>
        public static float GetAudioSpeedVal(AudioSpeeds audioSpeed)
        {
            switch (audioSpeed)
            {
                case Settings.AudioSpeeds.Slow: return 0.25f;
                case Settings.AudioSpeeds.Medium: return 0.5f;
                case Settings.AudioSpeeds.Fast: return 0.75f;
                case Settings.AudioSpeeds.Native: return 1.0f;
                default: return 0.5f;
            }
        }

        /// <summary>
        /// File names are the enum member's name plus a suffix, so renaming an enum member changes
        /// which files are looked up.
        /// </summary>
        public static string CurrDictDBFilename => CurrDict.ToString() + "DB.db3";
        public static string CurrDicTxtFilename => CurrDict.ToString() + ".txt";

        public static string CurrDictWordsSimplFilename => CurrDict.ToString() + "words.txt";

        public static string CurrDictCharsSimplFilename => CurrDict.ToString() + "chars.txt";

        public static string CurrDictWordsTradFilename => CurrDict.ToString() + "tradwords.txt";
        public static string CurrDictCharsTradFilename => CurrDict.ToString() + "tradchars.txt";

        public static Dicts CurrDict
        {
            get => (Dicts)Load("CurrDict", (int)Dicts.PlecoHD);
            set { Save("CurrDict", (int)value); }
        }

        public static bool DictInstalled
        {
            // For the default dictionary, installation is detected by its database file existing;
            // for any other, a stored flag keyed by the dictionary's name is used. The setter
            // writes that flag even for the default dictionary, where the getter does not read it.
            get => CurrDict == Dicts.PlecoHD ? PersonalFileIO.FileExists(CurrDictDBFilename)
                                   : Load("DictInstalled_" + CurrDict.ToString(), false);
            set { Save("DictInstalled_" + CurrDict.ToString(), value); }
        }

        public static int MSToWaitBeforePlayingPerDictEntry
        {
            get => Load("MSToWaitBeforePlayingPerDictEntry", 3000);
            set { Save("MSToWaitBeforePlayingPerDictEntry", value); }
        }

        public static int MaxsCharsPerSentence
        {
            get => Load("MaxsCharsPerSentence", 3000);
            set { Save("MaxsCharsPerSentence", value); }
        }

        public enum ShowTransTypes
        {
            KeepLast,
            Always,
            Never,
        }

        public static ShowTransTypes ShowTransType
        {
            get
            {
                // KeepLast, which is also the unset default, is reported as Never, so readers only
                // see Always or Never.
                ShowTransTypes tmp = (ShowTransTypes)Load("ShowTransType", (int)ShowTransTypes.KeepLast);
                if (tmp == ShowTransTypes.KeepLast) return ShowTransTypes.Never;
                else return tmp;
            }
            set { Save("ShowTransType", (int)value); }
        }

        public static int AnnotationCount
        {
            get => Load("AnnotationCount", 0);
            set { Save("AnnotationCount", value); }
        }

        public static int MaxSentencesPerText
        {
            get
            {
                // Values above 3000 are reported as 3000 unless Licensing.HasFileReaderModule is
                // true; the stored value is kept as it was.
                int tmp = Load("MaxSentencesPerText", 3000);
                if (tmp > 3000 && !Licensing.HasFileReaderModule)
                    return 3000;
                return tmp;

            }
            set { Save("MaxSentencesPerText", value); }
        }

        public static bool ShowRateReminder
        {
            get => Load("ShowRateReminder", true);
            set { Save("ShowRateReminder", value); }
        }

        public static bool DisableSlider
        {
            get => false;
            set { Save("DisableSlider", value); }
        }

        public static bool SetCharsKnownAtSetWordKnown
        {
            get => Load("SetCharsKnownAtSetWordKnown", true);
            set { Save("SetCharsKnownAtSetWordKnown", value); }
        }

        /// <summary>
        /// In-memory only, unlike CleanShutdown, which is saved.
        /// </summary>
        public static bool LastShutdownWasClean { get; set; }

        public static bool CleanShutdown
        {
            get => Load("CleanShutdown", true);
            set { Save("CleanShutdown", value); }
        }

        public static bool ShowSentenceNumber
        {
            get => Load("ShowSentenceNumber", false);
            set { Save("ShowSentenceNumber", value); }
        }

        public static bool AutoSaveTexts
        {
            get => Load("AutoSaveTexts", false);
            set { Save("AutoSaveTexts", value); }
        }

        public static bool IsInitialisationCompleted
        {
            get => Load("IsInitialisationCompleted", false);
            set { Save("IsInitialisationCompleted", value); }
        }


        public static bool UpdatedToTraditionalVersion
        {
            get => Load("UpdatedToTraditionalVersion", false);
            set { Save("UpdatedToTraditionalVersion", value); }
        }

        public static string LastActiveVersion => Load("LastActiveVersion", "");
        public static string FirstActiveVersion
        {
            get
            {
                // Any V characters are stripped; if nothing is stored, the running Version is
                // saved, so the first version seen is the one kept on later reads.
                var v = Load("FirstActiveVersion", "").Replace("V", "");
                if (string.IsNullOrEmpty(v))
                {
                    v = Version;
                    Save("FirstActiveVersion", v);
                }

                return v;
            }
        }

        public static string LastOpenedPage
        {
            get => Load("LastOpenedPage", "none");
            set { Save("LastOpenedPage", value); }
        }

        public static string EMail
        {
            get => Load("EMail", "");
            set { Save("EMail", value); }
        }

        public static bool ShowStrokeOrder
        {
            get => Load("ShowStrokeOrder", true);
            set { Save("ShowStrokeOrder", value); }
        }

        public static void SetLastActiveVersion(string version = "")
        {
            // An empty argument means the running Version.
            if (version == "") version = Version;
            Save("LastActiveVersion", version);
        }

        /// <summary>
        /// Fetched through the Xamarin.Forms dependency service on every read.
        /// </summary>
        public static string Version => Xamarin.Forms.DependencyService.Get<IVersionInfo>().Version;

        public static bool ShowStats => true;

        /// <summary>
        /// These colour pairs switch on the resolved DarkMode, so they follow both DarkModeSetting
        /// and the assigned system value.
        /// </summary>
        public static Xamarin.Forms.Color TextColor => DarkMode
             ? Xamarin.Forms.Color.White : Xamarin.Forms.Color.Black;

        public static Xamarin.Forms.Color BackgroundColor => DarkMode
            ? Xamarin.Forms.Color.Black : Xamarin.Forms.Color.White;

        public static Xamarin.Forms.Color BackgroundGray => DarkMode
            ? Xamarin.Forms.Color.FromRgb(45, 45, 45) : Xamarin.Forms.Color.FromRgb(220, 220, 220);

        public static Xamarin.Forms.Color BackgroundLightGray => DarkMode
            ? Xamarin.Forms.Color.FromRgb(20, 20, 20) : Xamarin.Forms.Color.FromRgb(245, 245, 245);

        //! Hanzi

        public static bool IsCharKnown(char hanzi) => KnownChars.Contains(hanzi);
        /// <summary>
        /// Known characters kept as a string used as a set, each character once; null until
        /// ReadKnownChars or the KnownChars setter runs, and the Contains calls below need it set.
        /// </summary>
        public static string _knownChars;

        public static string KnownChars
        {
            get => _knownChars;
            set { _knownChars = value; }
        }

        /// <summary>
        /// Filter the known set by script using Hanzi's checks, keeping the original order.
        /// </summary>
        public static string KnownCharsSimpl => string.Join("", KnownChars.Where(c => Hanzi.IsHanziSimpl(c)));
        public static string KnownCharsTrad => string.Join("", KnownChars.Where(c => Hanzi.IsHanziTrad(c)));

        /// <summary>
        /// This overload is a substring test, so a two-character key counts as known only if both
        /// characters sit next to each other in that order in KnownChars.
        /// </summary>
        public static bool IsCharKnown(string key) => KnownChars.Contains(key);

        public static void ReadKnownChars()
        {
            var newKnownChars = "";
            // Rebuilds the set from the single-character keys of the known words list; longer keys
            // are ignored.
            var s = string.Join("", KnownWordsList.DefInst.KeyList.Where(n => n.Length == 1));
            for (int i = 0; i < s.Length; ++i)
            {
                var ch = s[i];
                // Skips repeats so each character appears once: keys a, b, a give ab.
                if (!newKnownChars.Contains(ch))
                    newKnownChars += ch;
            }

            // Assigned once at the end, so readers never see a partly built set.
            _knownChars = newKnownChars;
        }

        public static async Task AddKnownChar(string hanzi)
        {
            // Uses only the first character; an empty string throws at the index.
            await AddKnownChar(hanzi.ToCharArray()[0]);
        }

        public static async Task<bool> AddKnownChar(char hanzi, bool dbInsert = true) =>
            await AddKnownChar(hanzi, DateTime.Now, dbInsert);

        public static async Task<bool> AddKnownChar(char hanzi, DateTime addedDate, bool dbInsert = true)
        {
            var added = false;

            // Adds only characters not yet known and recognised as Hanzi, returning false for
            // duplicates or non-Hanzi input so callers can tell whether anything changed.
            if (!KnownChars.Contains(hanzi.ToString()) && Model.Hanzi.ContainsHanzi(hanzi.ToString()))
            {
                added = true;
                KnownChars = KnownChars + hanzi;
                // With dbInsert false only the in-memory set changes and nothing is added to the
                // list.
                if (dbInsert)
                    await (new KnownWord(hanzi, addedDate)).AddToList();
            }

            return added;
        }

        public static async Task RemoveKnownChar(string hanzi, bool dbDelete = true)
        {
            await RemoveKnownChar(hanzi.ToCharArray()[0], dbDelete);
        }

        public static async Task RemoveKnownChar(char hanzi, bool dbDelete = true)
        {
            // Removes every occurrence from the set and, by default, deletes the character from
            // the known words list; the delete call still runs when the character was not known.
            _knownChars = _knownChars.Replace(hanzi.ToString(), "");

            if (dbDelete)
                await KnownWordsList.DefInst.Delete(hanzi);
        }

        public static async Task ToggleKnownChar(char hanzi)
        {
            // Both directions use the default database behaviour.
            if (KnownChars.Contains(hanzi))
                await RemoveKnownChar(hanzi);
            else
                await AddKnownChar(hanzi);
        }

        /// <summary>
        /// The non-short-circuit &amp; runs both readers even when the first fails, so each table
        /// loads if its file exists; the result is true only when both were read.
        /// </summary>
        public static bool ReadCharWidths() => ReadPinyinWidth() & ReadAsciiWidth();

        static bool ReadPinyinWidth()
        {
            // Returns false without touching Hanzi.PinyinWidth when the file for the current sizes
            // is missing or when parsing fails, which is logged.
            if (System.IO.File.Exists(GetPinyinWidthFilePath()))
            {
                try
                {
                    // One number per line, parsed with DoubleSerializationCulture; if that is
                    // still null, double.Parse falls back to the current culture.
                    Hanzi.PinyinWidth = System.IO.File.ReadAllLines(GetPinyinWidthFilePath())
                    .Select(s => double.Parse(s, DoubleSerializationCulture)).ToArray();
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogIssue("ReadPinyinWidth:", e.ToString());
                }
            }

            return false;
        }

        public static void WritePinyinWidth()
        {
            // Writes one number per line in the same culture the reader uses, so files round-trip
            // only while DoubleSerializationCulture stays the same between write and read.
            System.IO.File.WriteAllLines(GetPinyinWidthFilePath(), Hanzi.PinyinWidth
                .Select(s => s.ToString(DoubleSerializationCulture)).ToArray());
        }

        /// <summary>
        /// Names carry both current font sizes, e.g. pinyin 22 and hanzi 25 give
        /// PinyinWidth22_25.txt, so widths for one size pair are never reused for another.
        /// </summary>
        static string GetPinyinWidthFilePath() =>
            PersonalFileIO.GetFilePath("PinyinWidth" + PinyinFontSize.ToString()
                         + "_" + HanziFontSize.ToString() + ".txt");

        static bool ReadAsciiWidth()
        {
            if (System.IO.File.Exists(GetAsciiWidthFilePath()))
            {
                // Unlike the pinyin reader, a parse error here is not caught and reaches the
                // caller.
                Hanzi.AsciiWidth = System.IO.File.ReadAllLines(GetAsciiWidthFilePath())
                    .Select(s => double.Parse(s, DoubleSerializationCulture)).ToArray();
                return true;
            }

            return false;
        }

        public static void WriteAsciiWidth()
        {
            System.IO.File.WriteAllLines(GetAsciiWidthFilePath(), Hanzi.AsciiWidth
              .Select(s => s.ToString(DoubleSerializationCulture)).ToArray());
        }

        /// <summary>
        /// Same naming as the pinyin file, e.g. AsciiWidth22_25.txt for those sizes.
        /// </summary>
        static string GetAsciiWidthFilePath() =>
            PersonalFileIO.GetFilePath("AsciiWidth" + PinyinFontSize.ToString()
                         + "_" + HanziFontSize.ToString() + ".txt");

        /// <summary>
        /// Null until InitParsingCulture picks a culture.
        /// </summary>
        public static System.Globalization.CultureInfo DoubleSerializationCulture { get; set; } = null;

        /// <summary>
        /// Picks the number culture by round-tripping 24.56 through a file under each candidate in
        /// turn: invariant, then en-US, then the current culture. The first candidate that reads
        /// back 24.56 is kept; later ones only fill DoubleSerializationCulture while it is still
        /// null, and a mismatch is only logged.
        /// </summary>
        public static void InitParsingCulture()
        {
            try
            {
                // Going through a real file tests the same write-then-read path the width files
                // use, not just string formatting.
                System.IO.File.WriteAllText(PersonalFileIO.GetFilePath("test.txt"),
                    24.56.ToString(System.Globalization.CultureInfo.InvariantCulture));
                string tmp = System.IO.File.ReadAllText(PersonalFileIO.GetFilePath("test.txt"));
                var res = double.Parse(tmp, System.Globalization.CultureInfo.InvariantCulture);
                // A mismatch logs the text read and the parsed value and leaves this candidate
                // unused.
                if (res != 24.56)
                {
                    Logger.LogIssue("InvariantCulture Write/Read Error", tmp + " res:"
                      + double.Parse(tmp, System.Globalization.CultureInfo.InvariantCulture)
                        .ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                    DoubleSerializationCulture = System.Globalization.CultureInfo.InvariantCulture;

                System.IO.File.WriteAllText(PersonalFileIO.GetFilePath("test2.txt"),
                   24.56.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                tmp = System.IO.File.ReadAllText(PersonalFileIO.GetFilePath("test2.txt"));
                res = double.Parse(tmp, System.Globalization.CultureInfo.GetCultureInfo("en-US"));
                if (res != 24.56)
                    Logger.LogIssue("en-US Write/Read Error", tmp + " res:" + double.Parse(tmp,
                     System.Globalization.CultureInfo.GetCultureInfo("en-US"))
                   .ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                else if (DoubleSerializationCulture == null)
                    DoubleSerializationCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");

                System.IO.File.WriteAllText(PersonalFileIO.GetFilePath("test3.txt"),
                   24.56.ToString(System.Globalization.CultureInfo.CurrentCulture));
                tmp = System.IO.File.ReadAllText(PersonalFileIO.GetFilePath("test3.txt"));
                res = double.Parse(tmp, System.Globalization.CultureInfo.CurrentCulture);
                if (res != 24.56)
                    Logger.LogIssue("CurrentCulture Write/Read Error", tmp + " res:" +
                        double.Parse(tmp, System.Globalization.CultureInfo.CurrentCulture)
                   .ToString(System.Globalization.CultureInfo.CurrentCulture));
                else if (DoubleSerializationCulture == null)
                    DoubleSerializationCulture = System.Globalization.CultureInfo.CurrentCulture;
            }
            catch (Exception e)
            {
                // Any exception stops the remaining tests; the invariant culture is used if none
                // was chosen before the failure.
                Logger.LogIssue("InitParsingCulture", e.ToString());
                if (DoubleSerializationCulture == null)
                    DoubleSerializationCulture = System.Globalization.CultureInfo.InvariantCulture;
            }
        }

        #region Settings

        /// <summary>
        /// Cache of every name read or written in this run, holding the boxed value of the type it
        /// was last saved or loaded with.
        /// </summary>
        public static Dictionary<string, object> values = new Dictionary<string, object>();

        [DebuggerStepThrough]
        public static void Save(string name, string value)
        {
            // The cache is updated first, so a following Load in this run returns the new value
            // without reading the store.
            if (values.ContainsKey(name)) values[name] = value;
            else values.Add(name, value);
            // Persists the value to the platform settings store through the Plugin.Settings
            // library.
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }

        [DebuggerStepThrough]
        public static void Save(string name, bool value)
        {
            if (values.ContainsKey(name)) values[name] = value;
            else values.Add(name, value);
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }

        [DebuggerStepThrough]
        public static void Save(string name, double value)
        {
            if (values.ContainsKey(name)) values[name] = value;
            else values.Add(name, value);
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }

        [DebuggerStepThrough]
        public static void Save(string name, float value)
        {
            if (values.ContainsKey(name)) values[name] = value;
            else values.Add(name, value);
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }

        [DebuggerStepThrough]
        public static void Save(string name, int value)
        {
            if (values.ContainsKey(name)) values[name] = value;
            else values.Add(name, value);
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }

        [DebuggerStepThrough]
        public static void Save(string name, DateTime value)
        {
            if (values.ContainsKey(name)) values[name] = value;
            else values.Add(name, value);
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }

        [DebuggerStepThrough]
        public static string Load(string name, string defaultValue)
        {
            // The string overload calls ToString on whatever is cached, so it works even when the
            // name was saved with another type.
            if (values.ContainsKey(name)) return values[name].ToString();
            else
            {
                // On a cache miss the store is read with the given default and the result, default
                // included, is cached, so later reads ignore any different default passed in.
                var tmp = CrossSettings.Current.GetValueOrDefault(name, defaultValue);
                values.Add(name, tmp);
                return tmp;
            }
        }

        [DebuggerStepThrough]
        public static bool Load(string name, bool defaultValue)
        {
            // Typed overloads unbox the cached object, so a name saved as one type and loaded as
            // another, such as double versus float, throws InvalidCastException; enum properties
            // must keep to the int overloads.
            if (values.ContainsKey(name)) return (bool)values[name];
            else
            {
                var tmp = CrossSettings.Current.GetValueOrDefault(name, defaultValue);
                values.Add(name, tmp);
                return tmp;
            }
        }

        [DebuggerStepThrough]
        public static float Load(string name, float defaultValue)
        {
            if (values.ContainsKey(name)) return (float)values[name];
            else
            {
                var tmp = CrossSettings.Current.GetValueOrDefault(name, defaultValue);
                values.Add(name, tmp);
                return tmp;
            }
        }

        [DebuggerStepThrough]
        public static int Load(string name, int defaultValue)
        {
            if (values.ContainsKey(name)) return (int)values[name];
            else
            {
                var tmp = CrossSettings.Current.GetValueOrDefault(name, defaultValue);
                values.Add(name, tmp);
                return tmp;
            }
        }

        [DebuggerStepThrough]
        public static double Load(string name, double defaultValue)
        {
            if (values.ContainsKey(name)) return (double)values[name];
            else
            {
                var tmp = CrossSettings.Current.GetValueOrDefault(name, defaultValue);
                values.Add(name, tmp);
                return tmp;
            }
        }

        [DebuggerStepThrough]
        public static DateTime Load(string name, DateTime defaultValue)
        {
            if (values.ContainsKey(name)) return (DateTime)values[name];
            else
            {
                var tmp = CrossSettings.Current.GetValueOrDefault(name, defaultValue);
                values.Add(name, tmp);
                return tmp;
            }
        }
        #endregion
    }
}
