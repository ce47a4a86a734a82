/*
 * Decides which premium features the user may use by combining persisted purchase flags, a
 * time-limited free period and usage counters with free quotas. Purchase flags are loaded lazily
 * from Settings into nullable static caches and written back through their setters. SavePurchase,
 * RevokePurchase and the reset methods drive those setters. Feature checks such as CanExport,
 * CanDoExercises and AddToTodaysTranslationList look first at module ownership, then at
 * FreeUntilDate, then at the relevant counter. The daily translation counters rely on
 * ResetLastUsedDate, which the TodaysTranslationCount getter calls so that a new calendar day
 * zeros them before they are read.
 */
using Newtonsoft.Json;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex
{
	public static class Licensing
	{
        public static DateTime OriginalFreeUntilDate = new DateTime(2018, 3, 31);
        /// <summary>
        /// When true, every Has...Module getter returns true without reading Settings, and
        /// CanReadSentence starts limiting sentence indexes for users without premium.
        /// </summary>
        public static bool UseNewFreeVersionLimitations = false; // set to true to switch to new free version

        /// <summary>
        /// Builds a text table covering today and the following 59 days. Each line holds the
        /// culture's short date, a space and the GetDailyCode value, and every line, including the
        /// last, ends with a newline.
        /// </summary>
        public static string GetDailyCodes()
        {
            string codes = "";
            for (int i = 0; i < 60; i++)
            {
                DateTime dt = System.DateTime.Today.AddDays(i);
                codes += dt.ToShortDateString() + " " + GetDailyCode(dt).ToString() + "\n";
            }
            return codes;
        }
        /// <summary>
        /// Derives a day's code from the date alone: a = Year - Month + Day * DayOfYear, multiplied
        /// by pi and truncated toward zero by the int cast. For example, a = 100 gives 314.159...,
        /// so the code is 314. No stored state is involved, so the same date gives the same code on
        /// every call.
        /// </summary>
        public static int GetDailyCode(DateTime date)
        {
            int a = date.Year - date.Month + (date.Day * date.DayOfYear);
            double aPi = a * 3.1415926535897931;
            return (int)(aPi);

        }
        /// <summary>
        /// Code for the local current date, the same value that appears on the first line of
        /// GetDailyCodes.
        /// </summary>
        public static int GetTodaysCode()
        {
            return GetDailyCode(DateTime.Today);
        }

        /// <summary>
        /// Maps a module to a display name. Enum values without a case keep the placeholder
        /// "error". When titleCase is true, the en-US TextInfo capitalises the words, so
        /// "flashcards &amp; exporting" becomes "Flashcards &amp; Exporting".
        /// </summary>
        public static string GetModuleName(Modules m, bool titleCase = true)
        {
            string str = "error";
            switch (m)
            {
                case Modules.Translations:
                    str = "translation";
                    break;
                case Modules.Exercises:
                    str = "exercises";
                    break;
                case Modules.Flashcards:
                    str = "flashcards & exporting";
                    break;
                case Modules.Links:
                    str = "links";
                    break;
                case Modules.FileReader:
                    str = "file reader";
                    break;
                case Modules.PremiumBundle:
                    str = "One-time purchase";
                    break;
                case Modules.PremiumBundle_Sale:
                    str = "premium bundle 50% discount";
                    break;
                case Modules.StrokeOrder:
                    str = "stroke order";
                    break;
                case Modules.Monthly:
                    str = "Monthly subscription";
                    break;
            }
            if (titleCase)
                str = new CultureInfo("en-US", false).TextInfo.ToTitleCase(str);

            return str;
        }
        #region persistant data

        /// <summary>
        /// Persisted switch. When it is set, HasPremiumBundle stops granting premium in debug mode,
        /// and FreeUntilDate falls back to an early date so the free period counts as over.
        /// </summary>
        public static bool DisablePremium
        {
            get { return Settings.Load("DisablePremium", false); }
            set { Settings.Save("DisablePremium", value); }
        }

        /// <summary>
        /// Fixed end of the discount offer, built with the en-US calendar. If building it throws,
        /// the issue is reported and today's date is returned instead.
        /// </summary>
        public static DateTime DiscountUntil
        {
            get
            {
                try
                {
                    System.Globalization.Calendar cal = CultureInfo.CreateSpecificCulture("en-US").Calendar;
                    DateTime dt = new DateTime(2018, 4, 30, cal);
                    dt = dt.Date; // set time to 0:00 (otherwise it will be evaluated as expired after the first click)

                    return dt;
                }
                catch (Exception ex)
                {
                    Logger.LogIssue("DiscountUntil error", ex.ToString());
                    return DateTime.Now.Date;
                }
            }
        }
        public static bool HadFree14Days
        {
            get { return Settings.Load("HadFree14Days", false); }
            set { Settings.Save("HadFree14Days", value); }
        }
        /// <summary>
        /// Persisted switch that makes FreeUntilDate return a later fixed date when no future
        /// NewFreeUntil is stored.
        /// </summary>
        public static bool ExtendFreePeriod
        {
            get { return Settings.Load("ExtendFreePeriod", false); }
            set { Settings.Save("ExtendFreePeriod", value); }
        }
        public static DateTime NewFreeUntil
        {
            // The default is one day before now, so a value that was never saved is already in the
            // past and the first check in FreeUntilDate falls through.
            get { return Settings.Load("NewFreeUntil", System.DateTime.Now.AddDays(-1)); }
            set { Settings.Save("NewFreeUntil", value); }
        }
        public static string PremiumFreeUntilMsg
        {
            get { return "Premium feature - free until " + FreeUntilString; }
        }
        /// <summary>
        /// Resolves the end of the free period in priority order. A future NewFreeUntil wins; next
        /// comes the extended fixed date; then an early date when DisablePremium is set; otherwise
        /// the original fixed date is used. Each read of NewFreeUntil goes through Settings.
        /// </summary>
        public static DateTime FreeUntilDate
        {
            get
            {
                if (NewFreeUntil > DateTime.Now)
                {
                    return NewFreeUntil;
                }
                if (ExtendFreePeriod)
                {
                    return new DateTime(2018, 5, 30);
                }
                else
                {
                    if (DisablePremium)
                    {
                        return new DateTime(2001, 1, 1);
                    }
                    return new DateTime(2018, 3, 31);
                }
            }
        }
        public static bool IsInFreePeriod
        {
            // Inclusive comparison: the user is still in the free period at the exact instant of
            // FreeUntilDate.
            get { return DateTime.Now <= FreeUntilDate; }
        }
        public static string FreeUntilString
        {
            get
            {
                // Fallback text, returned only if formatting FreeUntilDate throws. Otherwise the
                // result uses the current culture's short date format.
                string d = "31.03.2018";
                try
                {
                    d = FreeUntilDate.ToShortDateString();
                }
                catch (Exception ex)
                {
                }
                return d;
            }
        }
        /// <summary>
        /// Holding the premium bundle unlocks every module; through HasPremiumBundle this also
        /// covers an active subscription and the debug-mode grant. Without it, the matching
        /// Has...Module getter decides. PremiumBundle, PremiumBundle_Sale and Monthly fall to the
        /// default branch and return false.
        /// </summary>
        public static bool HasModule(Modules m)
        {
            if (HasPremiumBundle)
            {
                return true;
            }
            switch (m)
            {
                case Modules.Translations:
                    return HasTranslationsModule;
                case Modules.Exercises:
                    return HasExercisesModule;
                case Modules.Flashcards:
                    return HasFlashcardsModule;
                case Modules.Links:
                    return HasLinksModule;
                case Modules.FileReader:
                    return HasFileReaderModule;
                case Modules.StrokeOrder:
                    return HasStrokeOrderModule;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Premium users, and everyone in the old limitation mode, may read any sentence. Otherwise
        /// texts that cannot be edited allow indexes up to 100, and editable texts allow indexes up
        /// to 10. Example: in an editable text, sentIdx 10 gives true and 11 gives false, while a
        /// non-editable text with sentIdx 50 gives true.
        /// </summary>
        public static bool CanReadSentence(SavedText st, int sentIdx)
        {
            if (HasPremiumBundle)
            {
                return true;
            }
            if (UseNewFreeVersionLimitations == false)
            {
                return true;
            }
            if ((!st.CanBeEdited) && (sentIdx <= 100))
            {
                return true;
            }
            if (sentIdx <= 10)
            {
                return true;
            }
            return false;
        }



        #endregion
        #region check the status of modules

        /// <summary>
        /// Null means the flag has not been loaded yet. The first getter call fills it from
        /// Settings, and later calls use the cached value.
        /// </summary>
        private static bool? _hasPremiumBundle;
        public static bool HasPremiumBundle
        {
            get
            {
                if (_hasPremiumBundle == null)
                {
                    _hasPremiumBundle = Settings.Load("_hasPremiumBundle", false);
                }
                // Premium is granted by the stored purchase, by an active subscription, or by
                // debug mode unless DisablePremium is set.
                return _hasPremiumBundle.Value || HasActiveSubscription || (Globals.InDebugMode && DisablePremium == false);
            }
            set
            {
                // Updates the cache and persists the value in one step, so later reads skip
                // Settings.
                _hasPremiumBundle = value;
                Settings.Save("_hasPremiumBundle", value);
            }
        }

        /// <summary>
        /// Monthly subscription flag, cached the same way as _hasPremiumBundle. SavePurchaseState
        /// writes it for Modules.Monthly.
        /// </summary>
        private static bool? _hasActiveSubscription;
        public static bool HasActiveSubscription
        {
            get
            {
                if (_hasActiveSubscription == null)
                {
                    _hasActiveSubscription = Settings.Load("_hasActiveSubscription", false);
                }
                return _hasActiveSubscription.Value;
            }
            set
            {
                _hasActiveSubscription = value;
                Settings.Save("_hasActiveSubscription", value);
            }
        }

        /// <summary>
        /// Null until the first read, like the other module caches. The module properties below all
        /// follow this pattern, each with its own settings key.
        /// </summary>
        private static bool? _hasFileReaderModule;
        public static bool HasFileReaderModule
        {
            get
            {
                // Under the new free-version limitations the module is open to everyone, so the
                // stored flag is not consulted.
                if (UseNewFreeVersionLimitations)
                    return true;

                if (_hasFileReaderModule == null)
                {
                    _hasFileReaderModule = Settings.Load("_hasFileReaderModule", false);
                }
                // Owning the bundle also unlocks the module, and HasPremiumBundle is evaluated
                // again on every call.
                return _hasFileReaderModule.Value || HasPremiumBundle;
            }
            // The setter is private, so only this class's purchase and reset methods change the
            // persisted flag.
            private set
            {
                _hasFileReaderModule = value;
                Settings.Save("_hasFileReaderModule", value);
            }
        }
        private static bool? _hasStrokeOrderModule;
        public static bool HasStrokeOrderModule
        {
            get
            {
                if (UseNewFreeVersionLimitations)
                    return true;

                if (_hasStrokeOrderModule == null)
                {
                    _hasStrokeOrderModule = Settings.Load("_hasStrokeOrderModule", false);
                }
                return _hasStrokeOrderModule.Value || HasPremiumBundle;
            }
            private set
            {
                _hasStrokeOrderModule = value;
                Settings.Save("_hasStrokeOrderModule", value);
            }
        }
        private static bool? _hasLinksModule;
        public static bool HasLinksModule
        {
            get
            {
                if (UseNewFreeVersionLimitations)
                    return true;

                if (_hasLinksModule == null)
                {
                    _hasLinksModule = Settings.Load("_hasLinksModule", false);
                }
                return _hasLinksModule.Value || HasPremiumBundle;
            }
            private set
            {
                _hasLinksModule = value;
                Settings.Save("_hasLinksModule", value);
            }
        }
        private static bool? _hasTranslationsModule;
        public static bool HasTranslationsModule
        {
            get
            {
                if (UseNewFreeVersionLimitations)
                    return true;

                if (_hasTranslationsModule == null)
                {
                    _hasTranslationsModule = Settings.Load("_hasTranslationsModule", false);
                }
                return _hasTranslationsModule.Value || HasPremiumBundle;
            }
            private set
            {
                _hasTranslationsModule = value;
                Settings.Save("_hasTranslationsModule", value);
            }
        }
        private static bool? _hasExercisesModule;
        public static bool HasExercisesModule
        {
            get
            {
                if (UseNewFreeVersionLimitations)
                    return true;

                if (_hasExercisesModule == null)
                {
                    _hasExercisesModule = Settings.Load("_hasExercisesModule", false);
                }
                return _hasExercisesModule.Value || HasPremiumBundle;
            }
            private set
            {
                _hasExercisesModule = value;
                Settings.Save("_hasExercisesModule", value);
            }
        }
        private static bool? _hasFlashcardsModule;
        public static bool HasFlashcardsModule
        {
            get
            {
                if (UseNewFreeVersionLimitations)
                    return true;

                if (_hasFlashcardsModule == null)
                {
                    _hasFlashcardsModule = Settings.Load("_hasFlashcardsModule", false);
                }
                return _hasFlashcardsModule.Value || HasPremiumBundle;
            }
            private set
            {
                _hasFlashcardsModule = value;
                Settings.Save("_hasFlashcardsModule", value);
            }
        }
        /// <summary>
        /// Zero also serves as the "not yet loaded" marker. While the stored count is zero, every
        /// read goes back to Settings; once it is nonzero, the cached value is used.
        /// </summary>
        private static int _totalExportsCount = 0;
        public static int TotalExportsCount
        {
            get
            {
                if (_totalExportsCount == 0)
                {
                    _totalExportsCount = Settings.Load("_totalExportsCount", 0);
                }
                return _totalExportsCount;
            }
            private set
            {
                _totalExportsCount = value;
                Settings.Save("_totalExportsCount", value);
            }
        }

        /// <summary>
        /// Number of trial exports allowed after the free period for users without the flashcards
        /// module.
        /// </summary>
        public static readonly int FreeExports = 5;
        /// <summary>
        /// Checks in order: the flashcards module, the free period, then the remaining trial
        /// exports. If trial exports remain, the user is asked to confirm and is shown the
        /// remaining count, e.g. 5 - 2 = 3 after two exports. Confirming uses up one export. Once
        /// the trial is used up, the page shows its module message instead. Cancelling or running
        /// out returns false.
        /// </summary>
        public static async Task<bool> CanExport(PELMETRAContentPage parent)
        {
            if (HasFlashcardsModule)
            {
                return true;
            }
            // Strictly before FreeUntilDate, unlike the inclusive test in IsInFreePeriod.
            if (DateTime.Now < FreeUntilDate)
            {
                return true;
            }
            if (TotalExportsCount < FreeExports)
            {
                if (await parent.DisplayAlert("Premium trial",
                                              string.Format("This is a premium feature - you have {0} free trial exports left. Export now?", FreeExports - TotalExportsCount),
                                              "OK",
                                              "Cancel"))
                {
                    // Goes through the private setter, so the new count is persisted before the
                    // method returns true.
                    TotalExportsCount++;
                    return true;
                }
            }
            else
            {

                // The page call is awaited only to show its message; this method still returns
                // false afterwards.
                await parent.CheckIfHasModuleAndShowMsgIfNot(Modules.Flashcards);
            }
            return false;
        }

        /// <summary>
        /// Free flashcard quota. Flashcards are only counted toward it after the free period ends.
        /// </summary>
        public static int FreeFlashcards
        {
            get { return 300; }
        }
        /// <summary>
        /// Uses zero as the "not loaded" marker, like _totalExportsCount.
        /// </summary>
        private static int _totalFlashcardCount = 0;
        public static int TotalFlashcardCount
        {
            get
            {
                if (_totalFlashcardCount == 0)
                {
                    _totalFlashcardCount = Settings.Load("_totalFlashcardCount", 0);
                }
                return _totalFlashcardCount;
            }
            private set
            {
                _totalFlashcardCount = value;
                Settings.Save("_totalFlashcardCount", value);
            }
        }
        /// <summary>
        /// Counts only after the free period, so flashcards done during it do not use up the
        /// FreeFlashcards quota.
        /// </summary>
        public static void IncrementTotalFlashcardCount()
        {
            if (DateTime.Now > FreeUntilDate)
            {
                TotalFlashcardCount++;
            }
        }

        /// <summary>
        /// CanOpenLink allows links while TotalLinkCount is at most this value.
        /// </summary>
        public static readonly int FreeLinks = 10;
        private static int _totalLinkCount = 0;
        public static int TotalLinkCount
        {
            get
            {
                if (_totalLinkCount == 0)
                {
                    _totalLinkCount = Settings.Load("_totalLinkCount", 0);
                }
                return _totalLinkCount;
            }
            private set
            {
                _totalLinkCount = value;
                Settings.Save("_totalLinkCount", value);
            }
        }
        /// <summary>
        /// Same rule as IncrementTotalFlashcardCount: links are counted only once the free period
        /// has ended.
        /// </summary>
        public static void IncrementTotalLinkCount()
        {
            if (DateTime.Now > FreeUntilDate)
            {
                TotalLinkCount++;
            }
        }

        /// <summary>
        /// Daily number of distinct translated segments allowed without the module or the free
        /// period.
        /// </summary>
        public static readonly int FreeDialyTranslation = 11;
        public static int MaxDialyGoogleTranslation { get { return 1000; } }
        private static int _todaysTranslationCount = 0;
        /// <summary>
        /// Today's list of (text id, sentence index) pairs that have already been allowed. It stays
        /// null until it is first loaded from its JSON setting.
        /// </summary>
        private static List<Tuple<Guid, int>> _todaysTranslationList { get; set; }
        /// <summary>
        /// Loads the list from its JSON setting once. If the setting is missing or deserialisation
        /// fails (the failure is logged), the getter falls back to an empty list, so callers never
        /// receive null.
        /// </summary>
        public static List<Tuple<Guid, int>> TodaysTranslationList
        {
            get
            {
                try
                {
                    if (_todaysTranslationList == null)
                    {
                        string tmp = Settings.Load("TodaysTranslationList", "");
                        if (string.IsNullOrEmpty(tmp) == false)
                        {
                            _todaysTranslationList = JsonConvert.DeserializeObject<List<Tuple<Guid, int>>>(tmp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, callerName: "TodaysTranslationList");
                }
                if (_todaysTranslationList == null)
                {
                    _todaysTranslationList = new List<Tuple<Guid, int>>();
                }
                return _todaysTranslationList;
            }
        }
        /// <summary>
        /// returns true if translation can work on this segment
        /// </summary>
        public static bool AddToTodaysTranslationList(Guid textId, int sentIdx)
        {
            // Tuple<Guid, int> compares by value, so the Contains check matches an earlier entry
            // with the same text id and sentence index, and that segment is allowed again without
            // being counted.
            var t = new Tuple<Guid, int>(textId, sentIdx);
            if (TodaysTranslationList.Contains(t))
            {
                return true;
            }
            // The count is incremented before the access checks, so every new segment raises it,
            // whether it is then allowed or refused. Reading the count first runs
            // ResetLastUsedDate, which clears the list and counters when a new day has started.
            TodaysTranslationCount++;
            // Module owners and free-period users pass here without their segment being added to
            // the list.
            if ((HasTranslationsModule == true) || IsInFreePeriod)
            {
                return true;
            }
            // Example: after ten counted segments, the eleventh makes the count 11 and passes; the
            // twelfth makes it 12 and is refused.
            if (TodaysTranslationCount > FreeDialyTranslation)
            {
                return false;
            }
            TodaysTranslationList.Add(t);
            try
            {
                // The whole list is rewritten on each addition. If serialising or saving fails,
                // the failure is logged and the segment is still allowed.
                string strList = JsonConvert.SerializeObject(TodaysTranslationList);
                Settings.Save("TodaysTranslationList", strList);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, callerName: "AddToTodaysTranslationList");
            }

            return true;
        }
        /// <summary>
        /// Each read first rolls the day over through ResetLastUsedDate, then reloads the persisted
        /// count. Any exception yields zero.
        /// </summary>
        public static int TodaysTranslationCount
        {
            get
            {
                try
                {
                    Licensing.ResetLastUsedDate();
                    _todaysTranslationCount = Settings.Load("TodaysTranslationCount", 0);
                }
                catch (Exception ex)
                {
                    _todaysTranslationCount = 0;
                }
                return _todaysTranslationCount;
            }
            private set
            {
                _todaysTranslationCount = value;
                Settings.Save("TodaysTranslationCount", value);
            }
        }
        private static int _todaysGoogleTranslationCount = 0;
        /// <summary>
        /// Reads the persisted count on every access. This getter does not run the daily reset
        /// itself, but ResetLastUsedDate zeros this count along with the translation count.
        /// </summary>
        public static int TodaysGoogleTranslationCount
        {
            get
            {
                try
                {
                    _todaysGoogleTranslationCount = Settings.Load("TodaysGoogleTranslationCount", 0);
                }
                catch (Exception ex)
                {
                    _todaysGoogleTranslationCount = 0;
                }

                return _todaysGoogleTranslationCount;
            }
            set
            {
                _todaysGoogleTranslationCount = value;
                Settings.Save("TodaysGoogleTranslationCount", value);
            }
        }
        public static int TotalFreeExercises
        {
            get { return 100; }
        }
        /// <summary>
        /// Uses zero as the "not loaded" marker, like the other usage counters.
        /// </summary>
        private static int _totalExerciseCount = 0;
        public static int TotalExerciseCount
        {
            get
            {
                if (_totalExerciseCount == 0)
                {
                    _totalExerciseCount = Settings.Load("_totalExerciseCount", 0);
                }
                return _totalExerciseCount;
            }
            private set
            {
                _totalExerciseCount = value;
                Settings.Save("_totalExerciseCount", value);
            }
        }
        /// <summary>
        /// Counts only after the free period, so exercises done during it do not use up the
        /// TotalFreeExercises quota.
        /// </summary>
        public static void IncrementTotalExerciseCount()
        {
            if (DateTime.Now > FreeUntilDate)
            {
                TotalExerciseCount++;
            }
        }
        /// <summary>
        /// Day stamp; comparing two stamps as strings tells whether the calendar day has changed.
        /// </summary>
        public static readonly string LastUsedDateFormat = "yyyyMMdd";
        public static string LastUsedDateString
        {
            // The default is yesterday's stamp, so when nothing has been saved the first
            // ResetLastUsedDate call sees a new day.
            get { return Settings.Load("LastUsedDateString", DateTime.Now.AddDays(-1).ToString(LastUsedDateFormat)); }
        }
        /// <summary>
        /// When the saved stamp differs from today's, clears today's translation list in memory,
        /// zeros both daily counters, saves today's stamp and returns true. Otherwise it changes
        /// nothing and returns false.
        /// </summary>
        public static bool ResetLastUsedDate()
        {
            if (LastUsedDateString != DateTime.Now.ToString(LastUsedDateFormat))
            {
                // new day started reset things
                _todaysTranslationList = new List<Tuple<Guid, int>>();
                // Uses the setter, which writes the value directly and does not call back into
                // this method.
                TodaysTranslationCount = 0;
                TodaysGoogleTranslationCount = 0;

                Settings.Save("LastUsedDateString", DateTime.Now.ToString(LastUsedDateFormat));

                return true;
            }
            return false;
        }
        /// <summary>
        /// Forces the next ResetLastUsedDate check, and therefore the next TodaysTranslationCount
        /// read, to start a new day.
        /// </summary>
        public static void SetLastUsedDateToYesterday()
        {
            Settings.Save("LastUsedDateString", DateTime.Now.AddDays(-1).ToString(LastUsedDateFormat));
        }
        #endregion

        /// <summary>
        /// Marks a module as owned in the in-memory caches only; nothing is saved to Settings. Both
        /// bundle variants set the bundle flag, while Monthly and any unlisted value change
        /// nothing.
        /// </summary>
        public static void SaveTestPurchase(Modules m)
        {
            switch (m)
            {
                case Modules.Translations:
                    _hasTranslationsModule = true;
                    break;
                case Modules.Exercises:
                    _hasExercisesModule = true;
                    break;
                case Modules.Flashcards:
                    _hasFlashcardsModule = true;
                    break;
                case Modules.Links:
                    _hasLinksModule = true;
                    break;
                case Modules.StrokeOrder:
                    _hasStrokeOrderModule = true;
                    break;
                case Modules.FileReader:
                    _hasFileReaderModule = true;
                    break;
                case Modules.PremiumBundle:
                case Modules.PremiumBundle_Sale:
                    _hasPremiumBundle = true;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Clears the listed module flags through their setters, so the false values are persisted.
        /// </summary>
        public static void ResetAllModules()
        {
            HasTranslationsModule = false;
            HasExercisesModule = false;
            HasFlashcardsModule = false;
            HasLinksModule = false;
            HasFileReaderModule = false;
            HasPremiumBundle = false;
        }
        /// <summary>
        /// In-memory counterpart of ResetAllModules: the caches become false without touching
        /// Settings, so a later reload from Settings restores the stored values.
        /// </summary>
        public static void ResetAllModulesTemp()
        {
            _hasTranslationsModule = false;
            _hasExercisesModule = false;
            _hasFlashcardsModule = false;
            _hasLinksModule = false;
            _hasFileReaderModule = false;
            _hasPremiumBundle = false;
        }
        /// <summary>
        /// Central mapping from module to persisted flag. Both bundle variants set the premium
        /// bundle, and Monthly sets the subscription flag.
        /// </summary>
        private static void SavePurchaseState(Modules m, bool purchased)
        {
            switch (m)
            {
                case Modules.Translations:
                    HasTranslationsModule = purchased;
                    break;
                case Modules.Exercises:
                    HasExercisesModule = purchased;
                    break;
                case Modules.Flashcards:
                    HasFlashcardsModule = purchased;
                    break;
                case Modules.Links:
                    HasLinksModule = purchased;
                    break;
                case Modules.FileReader:
                    HasFileReaderModule = purchased;
                    break;
                case Modules.StrokeOrder:
                    HasStrokeOrderModule = purchased;
                    break;
                case Modules.PremiumBundle:
                    HasPremiumBundle = purchased;
                    break;
                case Modules.PremiumBundle_Sale:
                    HasPremiumBundle = purchased;
                    break;
                case Modules.Monthly:
                    HasActiveSubscription = purchased;
                    break;
                default:
                    break;
            }
        }
        public static void SavePurchase(Modules m)
        {
            SavePurchaseState(m, true);
        }
        public static void RevokePurchase(Modules m)
        {
            SavePurchaseState(m, false);
        }

        /// <summary>
        /// Allowed with the module, while fewer than TotalFreeExercises have been counted, or
        /// during the free period. For example, a count of 99 still allows exercises, while 100
        /// needs one of the other conditions.
        /// </summary>
        public static bool CanDoExercises
        {
            get
            {
                if (HasExercisesModule)
                {
                    return true;
                }
                if (TotalExerciseCount < TotalFreeExercises)
                {
                    return true;
                }
                if (IsInFreePeriod)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same order of checks as CanDoExercises, applied to the flashcard quota.
        /// </summary>
        public static bool CanDoFlashcards
        {
            get
            {
                if (HasFlashcardsModule)
                {
                    return true;
                }
                if (TotalFlashcardCount < FreeFlashcards)
                {
                    return true;
                }
                if (IsInFreePeriod)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// No free-period check here. The quota is inclusive, so a count of 10 still allows opening
        /// links and 11 does not.
        /// </summary>
        public static bool CanOpenLink
        {
            get
            {
                if (HasLinksModule)
                {
                    return true;
                }
                return !(TotalLinkCount > FreeLinks);
            }
        }


    }
}
