/*
 * Stores reading texts in SQLite and reloads them. Each text's metadata (title, dates, reading
 * position, counts, difficulty, page layouts) is a row in the SavedText table, reached through one
 * lazily opened static async connection, while the body text goes through TextInDB under the same
 * ID and is cached in _text. Page layouts are kept per screen orientation as lists and turned into
 * JSON strings, because the lists are ignored by SQLite and only the strings are stored. Static
 * methods list, fetch, create, reset and delete records. InitializeDB creates the table, seeds
 * bundled stories and HSK sentence texts from asset files, and then raises DBInitialized.
 * Flashcard word lists are built from the current annotation and cached in a file and in memory.
 */
using System;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
using TorlaDex.UI.TextPageAndHelpers;

namespace TorlaDex.Model
{
	public class SavedText
    {
        /// <summary>
        /// Derived from TType and Title in SavedTType, never stored on its own.
        /// </summary>
        public enum SavedTextType { UserText, HSKSentence, Story }

        #region ### Properties ###

        //SQLite
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public bool IsStory { get; set; }
        public string Title { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastOpened { get; set; }
        /// <summary>
        /// Unread texts sort by creation, started ones by last use: CurrPosCharIdx 0 gives Created,
        /// 150 gives LastOpened.
        /// </summary>
        public DateTime SortDate { get { return CurrPosCharIdx <= 0 ? Created : LastOpened; } }
        public int CharCnt { get; set; }
        public int SentenceCnt { get; set; }
        /// <summary>
        /// Character offset of the reading position, compared against CharCnt in GetPercentRead.
        /// </summary>
        public int CurrPosCharIdx { get; set; }
        public bool CanBeEdited { get; set; }
        public bool FinishedReading { get; set; }
        public bool NoSplit { get; set; }
        public double Difficulty { get; set; }
        /// <summary>
        /// Not persisted; GetTextFromClipboard sets it when the clipboard read failed or held no
        /// Hanzi.
        /// </summary>
        [Ignore]
        public bool Error { get; set; }
        public DSTextType TType { get; set; }
        public SavedTextType SavedTType
        {
            get 
            {
                // PlainText maps to UserText. Any other type is classified by title, so "HSK 3
                // Sentences" gives HSKSentence and "A Short Story" gives Story.
                switch (TType)
                {
                    case DSTextType.PlainText:
                        return SavedTextType.UserText;
                    default:
                        return Title.StartsWith("HSK") && Title.EndsWith("Sentences") ? 
                                     SavedTextType.HSKSentence : SavedTextType.Story;
                }
            }
        }
        public string Category { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// True once a position is recorded or a page layout exists for the current orientation,
        /// even at position 0.
        /// </summary>
        [Ignore]
        public bool StartedReading { get { return CurrPosCharIdx > 0 || Pages != null; } } 
              
        //since SQLite can only work with basic datatypes, serialize list
        [Ignore]
        public List<PageFromTo> Pages { get { return Globals.InPortraitMode ? PagesPortrait : PagesLandscape; } 
                    // Both accessors pick a list by Globals.InPortraitMode at the moment of the
                    // call, so a layout set in portrait is not returned after switching to
                    // landscape.
                    set { if (Globals.InPortraitMode) PagesPortrait = value; else PagesLandscape = value; } }
        
        /// <summary>
        /// Cached landscape layout, filled on first read from the stored JSON string.
        /// </summary>
        private List<PageFromTo> _pagesLandscape;
        [Ignore]
        public List<PageFromTo> PagesLandscape
        {
            get
            {
                try
                {
                    // Deserializes only while the cache is empty and a string exists; on failure
                    // the error is logged and the field stays null, so the next read tries again.
                    if (_pagesLandscape == null && _pagesLandscapeSerialized != null)
                    {
                        _pagesLandscape = JsonConvert.DeserializeObject<List<PageFromTo>>(_pagesLandscapeSerialized);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "PagesLandscape");
                }

                return _pagesLandscape;
            }
            // Does not touch _pagesLandscapeSerialized, so the stored string keeps its old value
            // until it is also set, as ClearPages does.
            set { _pagesLandscape = value; }
        }

        /// <summary>
        /// Cached portrait layout, filled on first read from the stored JSON string, like the
        /// landscape one.
        /// </summary>
        private List<PageFromTo> _pagesPortrait;
        [Ignore]
        public List<PageFromTo> PagesPortrait
        {
            get
            {
                try
                {
                    if (_pagesPortrait == null && _pagesPortraitSerialized != null)
                    {
                        _pagesPortrait = JsonConvert.DeserializeObject<List<PageFromTo>>(_pagesPortraitSerialized);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "PagesPortrait");
                }

                return _pagesPortrait;
            }
            set { _pagesPortrait = value;; }
        }

        private string _pagesLandscapeSerialized;
        /// <summary>
        /// Column SQLite actually stores for the landscape layout. Once produced, the string is
        /// kept as is and is not regenerated when the list changes, until it is set to null.
        /// </summary>
        public string PagesLandscapeSerialized
        {
            get
            {
                try
                {
                    // Serializes only if no string is held yet and a list exists; otherwise
                    // returns whatever string is held, which may be null.
                    if (_pagesLandscapeSerialized == null && PagesLandscape != null)
                    {
                        _pagesLandscapeSerialized = JsonConvert.SerializeObject(PagesLandscape);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "PagesLandscapeSerialized");
                }

                return _pagesLandscapeSerialized;
            }
            set { _pagesLandscapeSerialized = value; }
        }
        
        private string _pagesPortraitSerialized;
        /// <summary>
        /// Same lazy JSON round-trip as PagesLandscapeSerialized, for the portrait layout.
        /// </summary>
        public string PagesPortraitSerialized 
        {
            get
            {
                try
                {
                    if (_pagesPortraitSerialized == null && PagesPortrait != null)
                    {
                        _pagesPortraitSerialized = JsonConvert.SerializeObject(PagesPortrait);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "PagesPortraitSerialized");
                }

                return _pagesPortraitSerialized;
            }
            set { _pagesPortraitSerialized = value; }
        }

        /// <summary>
        /// One connection shared by every instance and static method, created by the DBConn getter.
        /// </summary>
        private static SQLiteAsyncConnection _dbConn;

        public int HasTraditionalInt { get; set; }

        public bool HasTrad { get; set; }

        /// <summary>
        /// The placeholder title marks the scratch text that GetItemNamedPreviousText recreates on
        /// each use.
        /// </summary>
        public bool IsUnsaved { get { return Title == UnnamedTextTitle; } }

        public bool IsSaved { get { return Title != UnnamedTextTitle; } }

        /// <summary>
        /// Per-ID text file in Globals.SavedTextsPath, removed by Delete.
        /// </summary>
        [Ignore]
        private string TextFilePath { get { return Path.Combine(Globals.SavedTextsPath, ID + ".txt"); } }

        public const string UnnamedTextTitle = "LastText";

        #endregion ##################################################


        /// <summary>
        /// Read-only texts (canBeEdited false, as for bundled assets) also get NoSplit. ID stays
        /// Guid.Empty until SaveNew assigns one.
        /// </summary>
        public SavedText(string title, int currPosCharIdx, DSTextType ttype, bool canBeEdited=true)
        {
            Title = title;
            Created = DateTime.Now;
            LastOpened = DateTime.Now;
            CanBeEdited = canBeEdited;
            CurrPosCharIdx = CurrPosCharIdx;
            FinishedReading = false;
            TType = ttype;
            NoSplit = !canBeEdited;
        }

        /// <summary>
        /// Parameterless constructor that sqlite-net needs to build instances from rows in
        /// Table&lt;SavedText&gt;().
        /// </summary>
        public SavedText()
        {
        }

        private string _text;
        /// <summary>
        /// Only replaces the cache; nothing reaches the database until Save or SaveEdit is called.
        /// </summary>
        public void SetText(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Loads the body from TextInDB on first use and keeps it in _text. On any error it returns
        /// a fixed message instead of throwing, so callers receive that string as if it were the
        /// text.
        /// </summary>
        public async Task<string> GetText()
        {
            try
            {
                if (_text == null)
                {
                    TextInDB tid = await TextInDB.GetFromID(ID);
                    _text = tid.Text;
                }
                return _text;
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "GetText");
                return "Error loading text";
            }
        }

        /// <summary>
        /// Raised with a null sender once InitializeDB has seeded and updated every record.
        /// </summary>
        public static event EventHandler DBInitialized;

        /// <summary>
        /// 100 is shown without decimals; other values get two, for example 42.5 becomes "42.50%".
        /// </summary>
        public string GetPercentReadString()
        {
            double pr = GetPercentRead();
            if (pr == 100)
                return "100%";
            else
                return pr.ToString("0.00") + "%";
        }

        /// <summary>
        /// With CurrPosCharIdx 250 and CharCnt 1000 the result is 25.0, while 1200 is capped at
        /// 100. A position of 0 or below returns 0, and a positive position with CharCnt 0 gives
        /// infinity, which the cap turns into 100.
        /// </summary>
        public double GetPercentRead()
        {
            double percentRead = 0.0;
            if (CurrPosCharIdx > 0)
            {
                percentRead = (double)CurrPosCharIdx / (double)CharCnt * 100.0;
                percentRead = Math.Min(percentRead, 100.0);
            }
            return percentRead;
        }

        /// <summary>
        /// Calls SaveEdit without text, so only the metadata row is rewritten.
        /// </summary>
        public async Task UpdateLastOpened()
        {
            try
            {
                LastOpened = DateTime.Now;
                await SaveEdit();
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "UpdateLastOpened");
            }
        }

        /// <summary>
        /// Removes the row, then the per-ID text file; File.Delete does not throw when that file
        /// does not exist.
        /// </summary>
        public async Task Delete()
        {
            try
            {
                await DBConn.DeleteAsync(this);
                File.Delete(TextFilePath);
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "Delete");
            }
        }

        /// <summary>
        /// The database file path comes from the platform's IAssetsFileHelper through
        /// DependencyService the first time the property is read.
        /// </summary>
        public static SQLiteAsyncConnection DBConn
        {
            get
            {
                if (_dbConn == null)
                    _dbConn = new SQLiteAsyncConnection(DependencyService.Get<IAssetsFileHelper>().GetDBFilePath(
                                                                                        "SavedTexts.db3"));
                return _dbConn;
            }
        }

        /// <summary>
        /// A text passed in replaces the cache first. An empty ID means the record was never
        /// inserted, so it goes to SaveNew; otherwise SaveEdit updates the row and, if the text is
        /// not blank, rewrites the body.
        /// </summary>
        public async Task Save(string text=null) 
        {
            try
            {
                //if updating the record we need an ID
                if (text != null)
                    _text = text;
                if (ID == Guid.Empty)
                    await SaveNew(_text);
                else
                    await SaveEdit(_text);
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "Save");
            }
        }

        /// <summary>
        /// The whole body runs through Device.InvokeOnMainThreadAsync, and the returned task
        /// finishes when the inner async lambda completes.
        /// </summary>
        public async Task SaveNew(string text)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {

                    if (ID == Guid.Empty)
                        ID = Guid.NewGuid();
                    // Plain text counts string characters (null gives 0); other types use
                    // DSText.Length, which counts after DS parsing.
                    CharCnt = TType == DSTextType.PlainText ? text?.Length ?? 0 : new DSText(text).Length;
                    // NoSplit texts pass -1 instead of the annotation's per-page maximum, and
                    // SentenceCnt is the number of pieces SentenceSplitter returns.
                    int maxCharsPerSentencePage = NoSplit ? -1 : Annotation.GetMaxCharsPerSentencePage();
                    SentenceCnt = SentenceSplitter.SplitSentences(text, maxCharsPerSentencePage, false).Length;
                    // Read-only texts are always marked as traditional; editable ones are checked
                    // with Hanzi.IsTextTrad.
                    HasTrad = !CanBeEdited || Hanzi.IsTextTrad(text);
                    // The row is inserted before the body, and the body is saved under the same ID
                    // so GetText can find it later.
                    await DBConn.InsertAsync(this);
                    TextInDB textInDB = new TextInDB(ID, text, TType);
                    await textInDB.Save();
                    _text = text;
                }
                catch (Exception e)
                {
                    Logger.LogException(e, Logger.LogType.Error, "SaveNew");
                }
            });
        }

        /// <summary>
        /// The row is always updated. The body is rewritten only when text is not blank, so calling
        /// SaveEdit() with no arguments saves metadata alone.
        /// </summary>
        public async Task SaveEdit(string text=null, string translation=null)
        {
            try
            {
                await DBConn.UpdateAsync(this);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    _text = text;
                    TextInDB textInDB = new TextInDB(ID, text, TType);
                    await textInDB.Save();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "SaveEdit");
            }
        }

        /// <summary>
        /// Loads the body of every record whose title matches and returns the first whose text is
        /// identical; if none matches, a new plain-text record is inserted with that text.
        /// </summary>
        public static async Task<SavedText> GetExistingOrCreateNew(string title, string text)
        {
            SavedText st = null;
            foreach (SavedText sTxt in (await GetList()).Where((n) => n.Title == title))
            {
                if (await sTxt.GetText() == text)
                {
                    st = sTxt;
                    break;
                }
            }
            if (st == null)
            {
                st = new SavedText(title, 0, DSTextType.PlainText);
                await st.SaveNew(text);
            }
            return st;
        }
        /// <summary>
        /// Starts from a fresh placeholder record, fills its cache with the clipboard text without
        /// saving it, and sets Error when reading failed or no Hanzi was found.
        /// </summary>
        public static async Task<SavedText> GetTextFromClipboard(Page parent)
        {
            SavedText st = await GetItemNamedPreviousText(true);
            ClipboardInfo cbInfo = await ClipboardService.GetClipboardTextLoadUri(parent);
            st._text = cbInfo.Text;
            st.Error = cbInfo.Error || !cbInfo.ContainsHanzi;
            return st;
        }

        /// <summary>
        /// Deletes any existing placeholder record, then returns a new one with a fresh ID that has
        /// not yet been inserted; returns null on error.
        /// </summary>
        public static async Task<SavedText> GetItemNamedPreviousText(bool doReset = false)
        {
            try
            {
                string title = UnnamedTextTitle;
                SavedText item = (await GetList()).FirstOrDefault((n) => n.Title == title);
                if (item != null)
                    await item.Delete();
                item = new SavedText(UnnamedTextTitle, Annotation.CurrCharIndex, DSTextType.PlainText);
                item.ID = Guid.NewGuid();
                return item;
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "GetItemNamedPreviousText");
                return null;
            }
        }

        /// <summary>
        /// Returns the first item of GetList: the most recently opened text, or the first by title
        /// when no record has LastOpened set.
        /// </summary>
        public static async Task<SavedText> GetLastReadText()
        {
            try
            {
                return (await GetList()).FirstOrDefault();
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "GetLastReadText");
                return null;
            }
        }

        /// <summary>
        /// Returns null when no row has this ID, and default (null) after a logged error.
        /// </summary>
        public static async Task<SavedText> GetSavedText(Guid id)
        {
            try
            {
                return (await DBConn.Table<SavedText>().Where((n) => n.ID == id).FirstOrDefaultAsync());
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "GetSavedText");
                return default;
            }
        }

        /// <summary>
        /// Clears both orientation layouts on every record and saves it. Save goes through SaveEdit
        /// with the cached text, which is null for records whose body was never loaded, so only
        /// their metadata is written.
        /// </summary>
        public static async Task ResetSavedPages()
        {
            try
            {
                List<SavedText> items = await GetList();
                foreach (SavedText st in items)
                {
                    st.ClearPages();
                    await st.Save();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "ResetSavedPages");
            }
        }

        /// <summary>
        /// Both the list and its JSON string are cleared for each orientation, because each getter
        /// rebuilds one from the other while it is still set.
        /// </summary>
        public void ClearPages()
        {
            PagesLandscape = null;
            PagesLandscapeSerialized = null;
            PagesPortrait = null;
            PagesPortraitSerialized = null;
        }

        /// <summary>
        /// If every LastOpened is DateTime.MinValue (for example after DeleteAll), the list is
        /// sorted by title; otherwise by LastOpened, newest first. An empty table takes the title
        /// branch, since All is true on no items. Errors are logged and rethrown.
        /// </summary>
        public static async Task<List<SavedText>> GetList()
        {
            try
            {
                List<SavedText> items = await DBConn.Table<SavedText>().ToListAsync();
                if (items.All((n) => n.LastOpened == DateTime.MinValue))
                    return items.OrderBy((n) => n.Title).ToList();
                else
                    return items.OrderByDescending((n) => n.LastOpened).ToList();
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "GetList");
                throw e;
            }
        }

        /// <summary>
        /// Editable texts lose their body and their row. Read-only bundled texts are kept but reset
        /// to unread with LastOpened set to MinValue, which sends them to the alphabetical ordering
        /// in GetList. No exception is caught here.
        /// </summary>
        public static async Task DeleteAll()
        {
            List<SavedText> items = await GetList();
            for (int i = 0; i < items.Count; i++)
            {
                SavedText item = items[i];
                if (item.CanBeEdited)
                {
                    await (await TextInDB.GetFromID(item.ID)).Delete();
                    await DBConn.DeleteAsync(item);
                }
                else
                {
                    item.LastOpened = DateTime.MinValue;
                    item.CurrPosCharIdx = 0;
                    item.FinishedReading = false;
                    await item.SaveEdit();
                }
            }
        }

        //########## FlashCards ##########

        public Tuple<string, int>[] GetTextWordListUpToPos(int pos, PELMETRABusyIndicator bi = null)
        {
            // Keeps only words first seen at or before sentence pos.
            return GetTextWordListSentNrs(pos, bi).Where((n) => n.Item2 <= pos).ToArray();
        }

        /// <summary>
        /// Each line reads "word sentenceIndex", for example "学习 4". Lines that do not split into
        /// exactly two parts, such as the empty last line left by AppendLine, are skipped. With pos
        /// 0 or above, reading stops at the first word past pos, because the file lists words in
        /// ascending sentence order; pos -1 returns all words.
        /// </summary>
        public Tuple<string, int>[] GetTextWordListSentNrs(int pos=-1, PELMETRABusyIndicator bi = null)
        {
            string[] words = GetTextWordList(true, bi);
            List<Tuple<string, int>> words2 = new List<Tuple<string, int>>();
            foreach (string sen in words)
            {
                string[] snWd = sen.Split(' ');
                if (snWd.Length == 2)
                {
                    Tuple<string, int> wd = new Tuple<string, int>(snWd[0], int.Parse(snWd[1]));
                    if (pos >= 0 && wd.Item2 > pos)
                        break;
                    else
                        words2.Add(wd);
                }
            }
            return words2.ToArray();
        }
        
        /// <summary>
        /// Lookup order is the in-memory cache for the current script and format, then the
        /// "_vocab2" file (with a "trad" suffix for traditional), then a fresh build from
        /// Annotation's sentences. The file name uses the ID of Annotation.SavedText, and the file
        /// is ignored for the placeholder title, so scratch texts are rebuilt each time.
        /// </summary>
        public string[] GetTextWordList(bool includeSentNrs, PELMETRABusyIndicator bi = null)
        {
            string fileName = Annotation.SavedText.ID.ToString() + "_vocab2";
            if (Settings.Traditional)
            {
                if (includeSentNrs && _wordListSentIdxesTrad != null)
                    return _wordListSentIdxesTrad;
                else if (!includeSentNrs && _wordListTrad != null)
                    return _wordListTrad;
                fileName += "trad.txt";
            }
            else
            {
                if (includeSentNrs && _wordListSentIdxesSimpl != null)
                    return _wordListSentIdxesSimpl;
                else if (!includeSentNrs && _wordListSimpl != null)
                    return _wordListSimpl;
                fileName += ".txt";
            }
            if (PersonalFileIO.FileExists(fileName) && Title != UnnamedTextTitle)
            {
                string words = PersonalFileIO.ReadFile(fileName);
                return GetTextWordListFromString(words, includeSentNrs); 
            }
            else
            {
                // Each Hanzi entry is written once, with the index of the first sentence it
                // appears in: a word in sentences 0 and 3 gives the line "word 0".
                StringBuilder words2 = new StringBuilder();
                List<string> wordList = new List<string>();
                for (int i = 0; i < Annotation.AnnSentences.Length; i++)
                {
                    // The busy indicator, if one is given, shows one progress step per annotated
                    // sentence.
                    bi?.ShowProgressIndicator("Initializing Flashcards\r\n(will be done once for each text)", 
                                            i, Annotation.AnnSentences.Length);
                    List<MiniDictEntry> sen = Annotation.GetAnnSentence(i);
                    foreach (MiniDictEntry wt in sen)
                    {
                        if (wt.IsHanziEntry && !wordList.Contains(wt.OriginalKey))
                        {
                            words2.AppendLine(wt.OriginalKey + " " + i.ToString());
                            wordList.Add(wt.OriginalKey);
                        }
                    }
                }
                string words = words2.ToString();
                // The file is written even for the placeholder text, then parsed the same way as a
                // file that was read.
                PersonalFileIO.WriteFile(fileName, words);
                return GetTextWordListFromString(words, includeSentNrs);
            }
        }
        /// <summary>
        /// Drops carriage returns and splits on newlines. Without sentence numbers only the first
        /// token is kept, so "学习 4" becomes "学习". The result is cached in one of four fields chosen
        /// by includeSentNrs and Settings.Traditional.
        /// </summary>
        private string[] GetTextWordListFromString(string text, bool includeSentNrs)
        {
            string[] words = text.Replace("\r","").Split('\n');
            if (!includeSentNrs)
            {
                for (int i = 0; i < words.Length; i++)
                {
                    words[i] = words[i].Split(' ')[0];
                }
            }
            if (includeSentNrs && Settings.Traditional)
                _wordListSentIdxesTrad = words;
            else if (includeSentNrs)
                _wordListSentIdxesSimpl = words;
            else if (Settings.Traditional)
                _wordListTrad = words;
            else
                _wordListSimpl = words;
            return words;
        }
        /// <summary>
        /// In-memory word lists for this instance, one per script and per format (with or without
        /// sentence numbers).
        /// </summary>
        string[] _wordListSentIdxesSimpl, _wordListSimpl, _wordListSentIdxesTrad, _wordListTrad;

        /// <summary>
        /// Creates the table, then seeds bundled texts unless they already exist, refreshes HasTrad
        /// on editable texts, and raises DBInitialized. On any outer failure the last active
        /// version is set to "0" and the error is logged.
        /// </summary>
        public static async Task InitializeDB(bool forceResetHSKSentences = false)
        {
            try
            {
                await DBConn.CreateTableAsync<SavedText>();
                List<SavedText> stList;
                try
                {
                    stList = await GetList();
                    // When forced, databases whose recorded version sorts before "1.06.00" get the
                    // TType columns added. When not forced, finding "HSK 1 Sentences" ends
                    // initialization, so seeding runs only once. Errors here, such as adding a
                    // column that already exists, are swallowed so that seeding still runs.
                    if (forceResetHSKSentences)
                    {
                        if (   !string.IsNullOrEmpty(Settings.LastActiveVersion) 
                            && Settings.LastActiveVersion.CompareTo("1.06.00") < 0)
                        {
                            await DBConn.ExecuteAsync("ALTER TABLE TextInDB ADD COLUMN TType INT");
                            await DBConn.ExecuteAsync("ALTER TABLE SavedText ADD COLUMN TType INT");
                        }
                    }
                    else if (stList.Any((n) => n.Title == "HSK 1 Sentences"))
                        return;
                }
                catch (Exception)
                {
                }

                int minI = 1;
                // The list is read again so LoadText sees the current rows when deciding between
                // updating and inserting.
                List<SavedText> stList2 = (await GetList());
                stList = stList2;

                await LoadText(forceResetHSKSentences, stList, "StoryHSK1 Introduction.txt", "An Article", difficulty: 1, isStory: true);
                await LoadText(forceResetHSKSentences, stList, "StoryHSK2 Another Story.txt", "A Short Story", difficulty: 2, isStory: true);

                // Loads HSK levels 6 down to 1, for example "HSKSentsNeu6.txt" as "HSK 6
                // Sentences". Level 1 comes last, and its title is the marker checked above.
                for (int i = 6; i >= minI; i--)
                {
                    await LoadText(forceResetHSKSentences, stList, $"HSKSentsNeu{i}.txt", $"HSK {i} Sentences", difficulty: i);
                }
                stList2 = await GetList();
                // Recomputes the traditional flag from the body of every editable text and saves
                // metadata only.
                foreach (SavedText st in stList2)
                {
                    if (st.CanBeEdited)
                    {
                        string text = await st.GetText();
                        bool hasTrad = Hanzi.IsTextTrad(text);
                        st.HasTrad = hasTrad;
                        await st.SaveEdit();
                    }
                }
                DBInitialized?.Invoke(null, new EventArgs());
            }
            catch (Exception e)
            {
                Settings.SetLastActiveVersion("0");
                Logger.LogException(e, Logger.LogType.Error, "InitializeDB");
            }
        }

        /// <summary>
        /// Reads the asset text and its companion info file, for example "HSKSentsNeu3.txt" with
        /// "HSKSentsNeu3Info.txt". The first info line is the creation date in dd.MM.yyyy form, and
        /// the remaining lines, joined with '\n', form the description. When forced and a record
        /// with this title exists, that record is updated in place and keeps its ID; otherwise a
        /// new read-only DSText record is inserted.
        /// </summary>
        private static async Task LoadText(bool forceResetHSKSentences, List<SavedText> stList, string filename, string title, int difficulty,
                                            bool isStory = false)
        {
            try
            {
                string text = AssetFile.ReadText(filename);
                List<string> info = AssetFile.ReadLines(filename.Replace(".txt", "Info.txt")).ToList();
                DateTime created = DateTime.ParseExact(info[0], "dd.MM.yyyy", CultureInfo.InvariantCulture);
                info.RemoveAt(0);
                string desc = string.Join('\n', info);
                if (forceResetHSKSentences && stList.Where((n) => n.Title == title).FirstOrDefault() != null)
                {
                    SavedText stOld = stList.Where((n) => n.Title == title).First();
                    stOld.TType = DSTextType.DSText;
                    // The sentence count is the number of lines in the asset file.
                    stOld.SentenceCnt = AssetFile.ReadLines(filename).Length;
                    stOld.CharCnt = new DSText(text).Length;
                    stOld.Difficulty = difficulty;
                    stOld.HasTrad = true;
                    stOld.IsStory = isStory;
                    stOld.Description = desc;
                    stOld.Created = created;
                    await stOld?.SaveEdit(text);
                }
                else
                {
                    // Passing false makes the record read-only and sets NoSplit, so SaveNew also
                    // marks it as traditional.
                    SavedText st = new SavedText(title, 0, DSTextType.DSText, false)
                    { Difficulty = difficulty, Created = created, IsStory = isStory, HasTrad = true, Description = desc };
                    await st.SaveNew(text);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "LoadText");
            }
        }
    }
}
