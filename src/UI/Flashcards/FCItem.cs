/*
 * Defines a flashcard item that is stored as an SQLite row and decides whether the item may be
 * shown in a given flashcard mode. The stored primary key is the traditional form with the numeric
 * group value appended, so one word can have a separate row per group. `KeyTrad` recovers the word
 * by stripping the last character, and `Key` picks the traditional or simplified form from user
 * settings. `CanDisplayItem` checks block state on every call but caches the slower dictionary,
 * HSK and known-word checks per mode. Static helpers create the table, load all rows and delete
 * them.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards.Config;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorlaDex.UI.Flashcards
{
    public class FCItem
    {
        #region Instance Properties

        private string _dbKey;
        /// <summary>
        /// Holds the traditional form followed by the group number, e.g. "好" with a group that
        /// casts to 2 is stored as "好2".
        /// </summary>
        [PrimaryKey]
        public string DBKey { get { return _dbKey; }
            set { _dbKey = value; } }

        // Returns traditional if user settings say traditional or the key is a single character. Otherwise returns simplified.
        [Ignore, Newtonsoft.Json.JsonIgnore]
        public string Key
        {
            // A single-character key always uses the traditional form, so one-character items
            // ignore the simplified setting.
            get
            {
                if (Settings.Traditional || KeyTrad.Length == 1)
                {
                    return KeyTrad;
                }
                else
                {
                    return KeySimpl;
                }
            }
            // Depends on `Group` already being set, since its numeric value is appended as the
            // key's suffix.
            set { DBKey = value + ((int)this.Group).ToString(); }
        }
        public string KeySimpl { get; set; }

        public string KeyTrad
        {
            get
            {
                // Drops only the last character of the stored key, reversing the `Key` setter:
                // "好2" becomes "好".
                return this._dbKey.Substring(0, this._dbKey.Length - 1);
            }
        }

        public bool Blocked { get; set; }

        public FlashcardGroups Group { get; set; }
        public int CorrectAnswersCount { get; set; }
        public double Freq { get; set; }

        private bool _isNewItem;
        /// <summary>
        /// Set to true by the full constructor only when the correct count is 0.
        /// </summary>
        public bool IsNewItem { get { return _isNewItem; } set { this._isNewItem = value; } }

        [Ignore]
        public List<bool> Answers { get; set; }

        [Ignore]
        public List<DateTime> AnswerDates { get; set; }
        public bool ShowInReviewSet { get; set; }
        public string SampleSent { get; set; }

        /// <summary>
        /// -1 means no sample sentence index; the constructor overwrites it only for non-negative
        /// values.
        /// </summary>
        public int SentIdx { get; set; } = -1;
        public Guid TextID { get; set; }

        // Simplified and Traditional
        [Ignore]
        public char cKey
        {
            get
            {
                // Returns the first character of whichever form `Key` selects, and throws on an
                // empty key.
                return Key.ToCharArray()[0];
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor used when materializing rows; it starts the correct-answer
        /// count at 1, not 0, so such items are not flagged as new.
        /// </summary>
        public FCItem()
        {
            Answers = new List<bool>();
            AnswerDates = new List<DateTime>();
            CorrectAnswersCount = 1;
        }

        public FCItem(char key, FlashcardGroups group, int correctCount, Guid? textID = null) : this(key.ToString(), key.ToString(), group, correctCount, textID, -1, "")
        { }

        public FCItem(string keyTrad, string keySimpl, FlashcardGroups group, int correctCount, Guid? textID = null, int sentIdx = -1, string sent="")
        {
            this.CorrectAnswersCount = correctCount;
            // Must run before `Key` is assigned on the next line, or the group suffix in `DBKey`
            // would come from the default group.
            this.Group = group;
            Key = keyTrad;
            KeySimpl = keySimpl;
            Answers = new List<bool>();
            AnswerDates = new List<DateTime>();

            if (correctCount == 0)
                this.IsNewItem = true;

            if (textID != null)
                this.TextID = textID.Value;

            if(sentIdx >= 0)
                this.SentIdx = sentIdx;

            this.SampleSent = sent;
        }

        #region Methods
        /// <summary>
        /// Caches the helper result for the mode stored in `_canDisplayItemMode`. A call with a
        /// different mode recomputes and replaces the cached value.
        /// </summary>
        public bool? _canDisplayItem = null;
        private FCMode _canDisplayItemMode;
        public bool CanDisplayItem(FCMode mode)
        {
            // The blocked flag and the blocked-words list are checked before the cache, so they
            // take effect even after a cached true.
            if (this.Blocked)
                return false;

            if (BlockedWordsList.DefInst.IsInListSync(this.KeyTrad))
                return false;

            if (_canDisplayItem == null || !_canDisplayItemMode.Equals(mode))
            {
                _canDisplayItem = CanDisplayItemHelper(mode);
                _canDisplayItemMode = mode;
            }

            return _canDisplayItem.Value;
        }

        /// <summary>
        /// Keys missing from the mini dictionary are rejected. Single-character keys must be hanzi
        /// in the script the settings select. Any exception is logged and treated as not
        /// displayable.
        /// </summary>
        public bool CanDisplayItemHelper(FCMode mode)
        {
            try
            {
                if (Key.Length == 1)
                {
                    if (!Model.Hanzi.IsHanziSimpl(this.KeySimpl[0]) && Settings.Simplified)
                        return false;

                    if (!Model.Hanzi.IsHanziTrad(this.KeyTrad[0]) && Settings.Traditional)
                        return false;
                }

                if (Globals.MiniDict.ContainsEntry(Key))
                {
                    Model.MiniDictEntry mde = Globals.MiniDict.GetEntry(Key);

                    if (mde == null)
                        return false;

                    if (mode == FCMode.Text)
                    {

                        // A limit of 0 disables this filter. With a limit of 4, an entry with HSK
                        // 5 is hidden, and so is any entry with a negative HSK value.
                        if (FCSettings.Text.DontShowAboveHSK > 0 &&
                            ((mde.Hsk > FCSettings.Text.DontShowAboveHSK) ||
                            (mde.Hsk < 0)))
                            return false;

                        if (Key.Length == 1 && Settings.IsCharKnown(Key))
                            return false;

                        if (KnownWordsList.DefInst.IsInListSync(Key))
                            return false;
                    }

                    // Review mode hides the easy end instead: with a limit of 2, entries with HSK
                    // 1 or 2 are skipped.
                    if (mode == FCMode.Review && FCSettings.Review.DontShowAtOrBelowHSK > 0 && mde.Hsk <= FCSettings.Review.DontShowAtOrBelowHSK)
                        return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "CanDisplayItemHelper");
                return false;
            }

            return true;
        }
        #endregion
        #endregion

        #region DB Stuff
        public static async Task CreateTable()
        {
            try
            {
                await Model.DSDatabase.Database.dbConn.CreateTableAsync<FCItem>();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "CreateTable");
            }
        }

        public static async Task<List<FCItem>> GetList()
        {
            try
            {
                // Creating the table first lets a fresh database return an empty list instead of
                // an error.
                await Model.DSDatabase.Database.dbConn.CreateTableAsync<FCItem>();
                return await Model.DSDatabase.Database.dbConn.Table<FCItem>().ToListAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetList");
                return new List<FCItem>();
            }
        }

        public static async Task DeleteAll()
        {
            List<FCItem> list = await GetList();
            foreach (FCItem fcItem in list)
            {
                // Deletes one row per call, matched by its primary key.
                await Model.DSDatabase.Database.dbConn.DeleteAsync(fcItem);
            }
        }
        #endregion
    }
}
