/*
 * Boots the app: the constructor loads asset word lists into the static Hanzi and Pinyin tables
 * and installs the master page, and OnStart installs dictionary files on first run, reads data,
 * migrates after a version change and records crash state. Startup and OnSleep share the
 * Settings.CleanShutdown flag: OnSleep sets it, and the next OnStart logs a crash report when it
 * is still false, then clears it again. UpdateToTradVersion, with UpdateStarredSents, re-keys
 * stored known words, starred words, flashcards and starred sentences against the rebuilt
 * dictionary. PersonalFileIO resolves every file name against the Personal special folder before
 * reading, writing, appending, deleting or copying.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using TorlaDex.Model;
using TorlaDex.UI.Flashcards;
using System.Net;
using TorlaDex.UI;
using TorlaDex.UI.SettingsPages;
using System.Threading.Tasks;

namespace TorlaDex
{
	public class App : Application
	{
        /// <summary>
        /// Set by the constructor only after Init has run; DSMasterPg reads and writes MainPage
        /// through this instance, so it must be assigned before that property is first used.
        /// </summary>
        public static App DefInst { get; private set; }

        /// <summary>
        /// The getter uses an as-cast, so it yields null whenever MainPage holds some other page
        /// type.
        /// </summary>
        public static DSMasterPage DSMasterPg
        {
            get { return App.DefInst.MainPage as DSMasterPage; }
            set { App.DefInst.MainPage = value; }
        }

        public App ()
        {
            try
            {
                Guid logId = PerformanceTools.LogStart("App");

                // Replaces any existing application resource dictionary with an empty one before
                // the asset lists are loaded.
                Application.Current.Resources = new ResourceDictionary();

                Init();
                // Must come before the DSMasterPg assignment on the next line, because that setter
                // dereferences DefInst; reversing the two would throw on a null instance.
                DefInst = this;

                DSMasterPg = new DSMasterPage();
                // Records the managed id of the thread running the constructor for later use by
                // ThreadHelper.
                ThreadHelper.Initialize(Environment.CurrentManagedThreadId);

                PerformanceTools.LogElapsedTime(logId, "App vor ReadData");
                PerformanceTools.LogEnd(logId);
            }
            catch (Exception)
            {
            }

		}
        private static void Init()
        {
            try
            {
                // Each later step depends on the one before it: any exception ends the whole load,
                // is logged below, and leaves the tables that follow unfilled.
                Model.Annotator.Trans.Init();

                Hanzi.FrequencyListSimpl = DependencyService.Get<IAssetsFileHelper>().ReadText("CharFrequencyList.txt");
                Hanzi.FrequencyListTrad = DependencyService.Get<IAssetsFileHelper>().ReadText("CharFrequencyListTrad.txt");

                Hanzi.StrokeOrderChars = DependencyService.Get<IAssetsFileHelper>().ReadLines("StrokeOrderChars.txt").ToList();
                string[] StrokeOrderURLs = DependencyService.Get<IAssetsFileHelper>().ReadLines("StrokeOrderURLs.txt");
                // Pairs line i of the URL file with line i of the character file, so the character
                // file needs at least as many lines as the URL file; for example 3 URLs map
                // characters 0, 1 and 2.
                for (int i = 0; i < StrokeOrderURLs.Length; i++)
                {
                    Hanzi.StrokeOrderURLs.Add(Hanzi.StrokeOrderChars[i], StrokeOrderURLs[i]);
                }
                var fh = DependencyService.Get<IAssetsFileHelper>();
                Hanzi.DirtyPinyinList = fh.ReadLines("Pinyin.txt").ToList();
                Pinyin.CleanPinyinList = new List<string>();
                // These eight syllables stay in DirtyPinyinList but are left out of
                // CleanPinyinList; every other line of Pinyin.txt is copied over in file order.
                var specialPinyins = new string[] { "ng", "m", "de5", "hm", "hng", "n", "sei", "zhei" };
                foreach (string p in Hanzi.DirtyPinyinList)
                    if (!specialPinyins.Contains(p))
                        Pinyin.CleanPinyinList.Add(p);
                Hanzi.AsciiList = fh.ReadLines("Ascii.txt").ToList();
                // Appends the texts of HSK1.txt through HSK6.txt in level order, one entry per
                // level.
                for (int i = 1; i <= 6; i++)
                    Hanzi.HSKLevelCharsSimpl.Add(fh.ReadText($"HSK{i}.txt"));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "Init");
            }
        }

        protected override async void OnStart()
        {
            try
            {
                // On first run the current dictionary is set before copying, because the three
                // file names are read from Settings and depend on CurrDict.
                if (!Settings.DictInstalled)
                {
                    Settings.CurrDict = Dicts.CCCE;
                    AssetFile.CopyFromAssetsToAppDataFolder(Settings.CurrDictCharsSimplFilename);
                    AssetFile.CopyFromAssetsToAppDataFolder(Settings.CurrDictWordsSimplFilename);
                    AssetFile.CopyFromAssetsToAppDataFolder(Settings.CurrDictWordsTradFilename);
                }

                // The parsing culture is set up before Globals.ReadData, which runs next.
                Settings.InitParsingCulture();

                await Globals.ReadData();

                Settings.ReadCharWidths();
                Settings.ShowTranslation = false;

                string lastActiveVersion = Settings.LastActiveVersion;

                // Versions are compared as strings, character by character, so "1.09.12" sorts
                // before "1.10.00" and sets the flag; an empty or missing last version never does.
                if (!string.IsNullOrEmpty(Settings.LastActiveVersion) && lastActiveVersion.CompareTo("1.10.00") < 0)
                {
                    Globals.DoShowUpdateMsg = true;
                }

                // Runs before SetLastActiveVersion on purpose, since UpdateVersion decides whether
                // to migrate from the stored LastActiveVersion.
                await UpdateVersion();

                Settings.SetLastActiveVersion("");

                // LogStartUpMsg still sees the CleanShutdown value left by the previous session,
                // because the flag is only cleared further down.
                LogStartUpMsg();

                await Globals.RestorePurchases();
                
                // Keeps the previous session's result, then clears the flag so that it stays false
                // unless OnSleep runs; a crash before sleeping is then reported on the next start.
                Settings.LastShutdownWasClean = Settings.CleanShutdown;
                Settings.CleanShutdown = false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "OnStart");
            }
        }

        /// <summary>
        /// Builds one text block with licensing state, app version, region and translation
        /// settings.
        /// </summary>
        private static void LogStartUpMsg()
        {
            StringBuilder msg = new StringBuilder();

            msg.AppendLine($"App started - {Licensing.HasPremiumBundle} - {Licensing.UseNewFreeVersionLimitations}");
            msg.AppendLine("App Version " + Settings.Version);
            msg.AppendLine("Region  " + CultureInfo.CurrentCulture.ToString());
            msg.AppendLine("Translation  " + Settings.SystemLanguage + " " + Settings.TransType.ToString() + " " + Settings.TransDetail.ToString());

            // A clean previous shutdown only logs the block as a message; an unclean one outside
            // debug mode is reported twice, once as an issue and once as an error, with the last
            // opened page and last log appended.
            if (Settings.CleanShutdown)
            {
                Logger.LogMessage(msg.ToString());
            }
            else if (!Globals.InDebugMode)
            {
                Logger.LogIssue("Last instance crashed! Last page " + Settings.LastOpenedPage, msg.ToString() + "\r\nLastLog:" + Settings.LastLog, false);
                Logger.LogError("Last instance crashed! Last page " + Settings.LastOpenedPage + msg.ToString() + "\r\nLastLog:" + Settings.LastLog, false);
            }
        }

        /// <summary>
        /// Fetches one web page per stroke-order character, collects the first upload URL found on
        /// each, then puts the list on the clipboard and opens a mail draft with it as the body.
        /// </summary>
        private static void GetStrokeOrderLocations()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string z in Hanzi.StrokeOrderChars)
            {
                try
                {
                    WebClient client = new WebClient();

                    // Turns the first six characters of the entry into three percent-escaped
                    // pairs, for example "ABCDEF" gives "%AB%CD%EF"; a shorter entry throws and
                    // that entry is skipped by the catch below.
                    string code = "%" + z.Substring(0, 2) + "%" + z.Substring(2, 2) + "%" + z.Substring(4, 2);
                    string url = "https://commons.wikimedia.org/wiki/File:" + code + "-bw.png";
                    byte[] pageData = client.DownloadData(url);
                    string page = Encoding.UTF8.GetString(pageData);
                    // The URL is cut from its start up to the next double quote; pages without
                    // such a link add no line.
                    if (page.Contains("https://upload.wikimedia.org/wikipedia/commons"))
                    {
                        int index = page.IndexOf("https://upload.wikimedia.org/wikipedia/commons");
                        string textAfter = page.Substring(index);
                        int index2 = textAfter.IndexOf("\"");
                        string foundURL = textAfter.Substring(0, index2);
                        sb.AppendLine(foundURL);
                    }
                }
                catch (Exception)
                {
                }
            }

            string result = sb.ToString();
            try
            {
                ClipboardService.SetClipboard(result);
            }
            catch (Exception)
            {
                // A clipboard failure is rethrown, so in that case no mail draft is opened.
                throw;
            }
            Device.OpenUri(new Uri("mailto:dev@mailbox.example?subject=urls&body=" + result));
        }
        private async Task UpdateVersion()
        {
            try
            {
                if (Settings.DBInitialized)
                {
                    // Migration runs only on an initialized database and only when the stored
                    // version sorts before the current one as a string, or always in debug mode.
                    if ((!string.IsNullOrEmpty(Settings.LastActiveVersion) && Settings.LastActiveVersion.CompareTo(Settings.Version) < 0) || Globals.InDebugMode)
                    {
                        // When no one subscribes to NeedToReInit, the text-size flag is set
                        // instead so the change is picked up there.
                        if (NeedToReInit != null)
                        {
                            NeedToReInit(this, new EventArgs());
                        }
                        else
                        {
                            GeneralSettingsView.TextSizeChanged = true;
                        }


                        // After the database is re-initialized, HSK sentences are marked as
                        // updated and the saved pages are reset.
                        await SavedText.InitializeDB(true);
                        Globals.HSKSentencesUpdated = true;
                        await SavedText.ResetSavedPages();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "UpdateVersion");
            }
        }
        /// <summary>
        /// Rebuilds the dictionary database, then moves each stored key to its traditional form,
        /// logging every change into sb as "old-&gt;simplified traditional" lines.
        /// </summary>
        public static async Task UpdateToTradVersion(ContentPage page)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                await new FileCEDict().CreateSQLiteDBCCCE();
                foreach (KnownWord kw in await KnownWordsList.DefInst.LoadList())
                {
                    sb.Append(kw.Key);
                    // Single-character keys and keys missing from MiniDict keep their stored key
                    // unchanged.
                    if (Globals.MiniDict.ContainsEntry(kw.Key, true) && (kw.Key.Length > 1))
                    {
                        MiniDictEntry mde = Globals.MiniDict.GetEntry(kw.Key, true);
                        // The old row is removed before the changed item is inserted, because the
                        // key itself changes and the old row would otherwise remain.
                        await KnownWord.RemoveFromList(kw.Key, kw.Key);
                        kw.KeySimpl = kw.Key;
                        kw.Key = mde.KeyTrad;
                        await KnownWordsList.DefInst.Insert(kw);
                        sb.Append("->" + kw.KeySimpl + " " + kw.Key);
                    }
                    sb.AppendLine();
                }

                foreach (StarredWord sw in await StarredWordsList.DefInst.LoadList())
                {
                    sb.Append(sw.Key);
                    if (Globals.MiniDict.ContainsEntry(sw.Key, true) && (sw.Key.Length > 1))
                    {
                        MiniDictEntry mde = Globals.MiniDict.GetEntry(sw.Key, true);
                        await StarredWordsList.DefInst.Delete(sw.Key, sw.Key);
                        sw.KeySimpl = sw.Key;
                        sw.Key = mde.KeyTrad;
                        await StarredWordsList.DefInst.Insert(sw);
                        sb.Append("->" + sw.KeySimpl + " " + sw.Key);
                    }
                    sb.AppendLine();
                }

                // All flashcard rows are read into memory, then the table is dropped and
                // recreated, so every row must be inserted again below or it is lost.
                await DSDatabase.Database.dbConn.CreateTableAsync<FCItem>();
                var res = await DSDatabase.Database.dbConn.Table<FCItem>().ToListAsync();
                await DSDatabase.Database.dbConn.DropTableAsync<FCItem>();
                await DSDatabase.Database.dbConn.CreateTableAsync<FCItem>();

                foreach (var fi in res)
                {
                    sb.Append(fi.DBKey);
                    // The last character of DBKey is a type suffix and the rest is the word, for
                    // example "ABC" gives word "AB" and type "C".
                    string fiOldKey = fi.DBKey.Substring(0, fi.DBKey.Length - 1);
                    string fiType = fi.DBKey.Substring(fi.DBKey.Length - 1);
                    if (Globals.MiniDict.ContainsEntry(fiOldKey, true))
                    {
                        MiniDictEntry mde = Globals.MiniDict.GetEntry(fiOldKey, true);
                        fi.KeySimpl = fiOldKey;                            
                        // Only multi-character words receive the traditional key; a single
                        // character keeps its DBKey but still gets KeySimpl.
                        if ((fiOldKey.Length > 1) && (mde != null))
                        {
                            fi.DBKey = mde.KeyTrad + fiType;
                            if (string.IsNullOrEmpty(fi.Key))
                            {
                                await page.DisplayAlert("keytrad null", fiOldKey, "OK");
                            }
                        }
                            
                        // Both branches reinsert the row into the freshly created table.
                        await DSDatabase.Database.dbConn.InsertOrReplaceAsync(fi);

                        string key = string.IsNullOrWhiteSpace(fi.KeySimpl) ? "error" : fi.KeySimpl;
                        key = key + fi.DBKey;
                        sb.Append("->:" + key);
                    }
                    else
                    {
                        await DSDatabase.Database.dbConn.InsertOrReplaceAsync(fi);
                        sb.Append("->not in dict!!");
                    }
                    sb.AppendLine();
                }

                // Each character of KnownChars.txt is added as its own known word before the known
                // characters are read back into Settings.
                if (PersonalFileIO.FileExists("KnownChars.txt"))
                {
                    string str = PersonalFileIO.ReadFile("KnownChars.txt");
                    foreach (var ch in str)
                    {
                        await new KnownWord(ch).AddToList(true);
                    }
                }
                Settings.ReadKnownChars();

                await App.UpdateStarredSents(sb);

                // Translates the chosen audio mode into a play count and the speed for each play,
                // for example FastSlowFast gives 3 plays at fast, slow, fast.
                switch (Settings.AudioMode)
                {
                    case Settings.AudioModes.Once:
                        Settings.AudioPlayCnt = 1;
                        Settings.AudioSpeed1 = Settings.AudioSpeed;
                        break;
                    case Settings.AudioModes.Twice:
                        Settings.AudioPlayCnt = 2;
                        Settings.AudioSpeed1 = Settings.AudioSpeed;
                        Settings.AudioSpeed2 = Settings.AudioSpeed;
                        break;
                    case Settings.AudioModes.SlowFast:
                        Settings.AudioPlayCnt = 2;
                        Settings.AudioSpeed1 = Settings.AudioSpeeds.Slow;
                        Settings.AudioSpeed2 = Settings.AudioSpeeds.Fast;
                        break;
                    case Settings.AudioModes.FastSlow:
                        Settings.AudioPlayCnt = 2;
                        Settings.AudioSpeed1 = Settings.AudioSpeeds.Fast;
                        Settings.AudioSpeed2 = Settings.AudioSpeeds.Slow;
                        break;
                    case Settings.AudioModes.FastSlowFast:
                        Settings.AudioPlayCnt = 3;
                        Settings.AudioSpeed1 = Settings.AudioSpeeds.Fast;
                        Settings.AudioSpeed2 = Settings.AudioSpeeds.Slow;
                        Settings.AudioSpeed3 = Settings.AudioSpeeds.Fast;
                        break;
                }

                Settings.UpdatedToTraditionalVersion = true;

                // In developer or debug mode the report is copied and shown; otherwise it is
                // logged as an issue without a dialog.
                if (Settings.DeveloperMode || Globals.InDebugMode)
                {
                    ClipboardService.SetClipboard(sb.ToString());
                    await page.DisplayAlert("", sb.ToString(), "OK");
                }
                else
                {
                    Logger.LogIssue("Update msg", sb.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, logged and copied, so the caller never sees an
                // exception from this method.
                await page.DisplayAlert("", ex.ToString(), "OK");
                Logger.LogException(ex, Logger.LogType.Error, "UpdateToTradVersion");
                ClipboardService.SetClipboard(ex.ToString());
            }
        }
       
        /// <summary>
        /// Reloads HSK data, then for every starred sentence searches all sample sentences for its
        /// key and replaces the stored sentence with the current one.
        /// </summary>
        public static async Task UpdateStarredSents(StringBuilder sb)
        {
            await HSK.LoadDefInst(true);
            foreach (StarredSent sw in await StarredSentsList.DefInst.LoadList())
            {
                sb.Append(sw.Key);
                foreach (string[] SampleSentence in HSK.DefInst.SampleSentences)//search for updated sentence
                    foreach (string sent in SampleSentence)
                    {
                        // A sample sentence matches when it contains the key wrapped as "§key|".
                        if (sent.Contains("§" + sw.Key + "|"))
                        {
                            // Delete and insert run once for each matching sentence, so the stored
                            // sentence ends up as the last match found.
                            await StarredSentsList.DefInst.Delete(sw.Key);
                            StarredSent newSS = new StarredSent(sw.Key, sent);
                            await StarredSentsList.DefInst.Insert(newSS);
                            sb.Append("->" + sw.Key + " " + sw.Sentence);
                        }
                        sb.AppendLine();
                    }
            }
        }
        
        protected override void OnSleep()
		{
            // Marks this session as cleanly shut down for the crash check in the next OnStart, and
            // stops any audio still playing.
            Settings.CleanShutdown = true;
            Audio.StopPlaying();
            if (AppGoingToSleep != null)
            {
                AppGoingToSleep(null, new EventArgs());
            }
        }

        protected override async void OnResume()
        {
            try
            {
                // Only a LocalTextsPage on top of the detail navigation stack is refreshed on
                // resume; any other page is left as it is.
                if (App.DSMasterPg.Detail is NavigationPage Nav)
                    if (Nav.CurrentPage is LocalTextsPage ltp)
                        await ltp.ShowPage();
               
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "OnResume");
            }
        }

        /// <summary>
        /// Raised by UpdateVersion during migration; AppGoingToSleep is raised from OnSleep with a
        /// null sender.
        /// </summary>
        public static event EventHandler NeedToReInit;
        public static event EventHandler AppGoingToSleep;
    }

    public class PersonalFileIO
    {
        public static void WriteFile(string filename, String text)
        {
            var writer = new StreamWriter(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename));
            writer.Write(text);
            writer.Close();
            ReadFile(filename);
        }
        public static void WriteFile(string filename, byte[] bytes)
        {
            // A null byte array writes an empty file.
            File.WriteAllBytes(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename), bytes ?? new byte[0]);
            ReadFile(filename);
        }
        public static void AppendText(string filename, string text)
        {
            // File.AppendAllText creates the file when it does not exist.
            File.AppendAllText(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename), text);
        }
        public static string ReadFile(string filename)
        {
            return File.ReadAllText(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename));
        }
        public static string[] ReadAllLines(string filename)
        {
            return File.ReadAllLines(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename));
        }
        public static bool FileExists(string filename)
        {
            return File.Exists(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename));
        }

        public static void DeleteIfExists(string filename)
        {
            if (PersonalFileIO.FileExists(filename))
                File.Delete(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename));
        }

        public static string GetFilePath(string filename)
        {
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
        }

        public static void CopyFileToExernalStorage(string filename)
        {
            try
            {

                string source = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
                string destination = OsDepHelpers.GetExternalFilesDir() + "/" + filename;
                // An existing file at the destination is overwritten; any failure is logged and
                // not thrown to the caller.
                File.Copy(source, destination, true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "CopyFileToExernalStorage");
            }
        }

    }
}
