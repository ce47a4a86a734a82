/*
 * Keeps a deck of flashcard items for one group in memory, picks the next card by weighted random
 * draw, records answers, and stores items through a shared SQLite connection. Subclasses supply
 * the group, how items are loaded and which new items may be added. GetNext goes through
 * GetNextHelper, which first returns a pending new item, may add a character or radical found
 * inside existing words, and otherwise draws from the cumulative weights in Indexes.
 * UpdateCurrItem then scores CurrItem, saves it, updates the known character and word lists, and
 * rebuilds Indexes so the next draw sees the new weight.
 */
using SQLite;
using TorlaDex.UI.Flashcards.Config;
using TorlaDex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorlaDex.UI.Flashcards
{
    /// <summary>
    /// Base class for one group's deck. Items and Indexes are kept at the same positions, and
    /// CurrIndex points into both.
    /// </summary>
    public abstract class FlashcardItemsCollection
    {
        /// <summary>
        /// Holds the last random draw, which falls in the range from zero up to, but not including,
        /// the total weight.
        /// </summary>
        double rnd = 0.0;
        /// <summary>
        /// While no more than this many items can be displayed, GetNextHelper tries to add a new
        /// item on every call.
        /// </summary>
        protected const int MIN_ITEMS_COUNT = 7;

        /// <summary>
        /// Inits collection with items for its group; existing ones will be replaced
        /// </summary>
        public abstract Task InitList();
        protected abstract FlashcardGroups Group { get; }
        protected abstract Task LoadList();
        protected abstract Task<bool> AddItemIsPermissible(FCItem fi);

        /// <summary>
        /// Every instance and every static helper goes through this one shared database object.
        /// </summary>
        protected static DSDatabase DB 
        { 
            get 
            { 
                return DSDatabase.Database; 
            } 
        }

        public List<FCItem> Items 
        {
            get; 
            set;
        }

        /// <summary>
        /// Cumulative weights: Indexes[i] is the sum of the weights of Items[0] through Items[i],
        /// so the last entry is the total weight.
        /// </summary>
        protected List<double> Indexes 
        {
            get; 
            set; 
        }

        protected int CurrIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Throws when CurrIndex is outside Items, for example while Items is empty.
        /// </summary>
        public FCItem CurrItem
        {
            get
            {
                return Items[CurrIndex];
            }
        }

        /// <summary>
        /// SQLite's Ignore attribute keeps this property out of the table mapping. It only feeds
        /// the rule in GetNextHelper for adding new items.
        /// </summary>
        [Ignore]
        public List<bool> RecentAnswers
        {
            get;
            set;
        }

        [Ignore]
        public List<DateTime> RecentAnswerDates
        {
            get;
            set;
        }

        /// <summary>
        /// When false, UpdateCurrItem records nothing, so answers neither change weights nor reach
        /// FCStats.
        /// </summary>
        protected virtual bool DoUpdateItems { get; set; } = true;

        public FlashcardItemsCollection()
        {
            RecentAnswerDates = new List<DateTime>();
            RecentAnswers = new List<bool>();
            Items = new List<FCItem>();
            Indexes = new List<double>();
        }

        protected FCMode Mode 
        { 
            get; 
            set; 
        }

		/// <summary>
		/// Creates the table first, so a missing table yields an empty result instead of an error.
		/// The group filter runs in SQL, while the single-character filter runs in memory after
		/// loading. Any exception is logged and gives an empty list.
		/// </summary>
		public static async Task<List<Char>> GetAllChars()
		{
			try
			{
				await DB.dbConn.CreateTableAsync<FCItem>();
				return (await DB.dbConn.Table<FCItem>().Where(n => n.Group == FlashcardGroups.Hanzi || n.Group == FlashcardGroups.Words).ToListAsync())
						.Where(n => n.Key.Length == 1).Select(n => n.cKey).ToList();
			}
			catch (Exception exc)
			{
				Logger.LogException(exc, Logger.LogType.Error, "GetAllChars");
				return new List<char>();
			}
		}

		/// <summary>
		/// Returns keys of multi-character Words items that contain the given character, filtering
		/// in memory after loading all Words rows. Any error is logged and gives an empty list.
		/// </summary>
		public static async Task<List<string>> GetAllWordsContaining(char hanzi)
		{
			try
			{
				await DB.dbConn.CreateTableAsync<FCItem>();
				return (await DB.dbConn.Table<FCItem>().Where(n => n.Group == FlashcardGroups.Words).ToListAsync()).Where(
					n => n.Key.Length > 1 && n.Key.Contains(hanzi)).Select(n => n.Key).ToList();
			}
			catch (Exception exc)
			{
				Logger.LogException(exc, Logger.LogType.Error, "GetAllWordsContaining");
				return new List<string>();
			}
		}

		/// <summary>
		/// Each weight is 100 / 2^CorrectAnswersCount. For counts 0, 1 and 3 the weights are 100,
		/// 50 and 12.5, giving Indexes 100, 150 and 162.5, so an unanswered card is drawn eight
		/// times as often as one with three correct answers.
		/// </summary>
		protected void InitIndexes()
        {
            Indexes.Clear();
            double tmp = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                tmp += 100.0 / Math.Pow(2, Items[i].CorrectAnswersCount);
                Indexes.Add(tmp);
            }
        }

		/// <summary>
		/// Checks if we should return a new item instead of Items[CurrIndex]
		/// </summary>
		public virtual async Task<FCItem> GetNewItem()
        {
            // In starred-only mode no new items are offered, so GetNextHelper sets its "no more
            // items" flag.
            if (Mode == FCMode.Review && FCSettings.Review.ItemsToShow == FCSettings.ShowItemsMode.StarredOnly)
                return null;
            if (Mode == FCMode.Text && FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.StarredOnly)
                return null;
            // Items are scanned in order, and the first candidate found is returned without being
            // added to Items. For a multi-character word, a missing character is tried before that
            // word's radicals.
            foreach (FCItem fi in Items)
            {
                if (fi.Group == FlashcardGroups.Words && fi.Key.Length > 1)
                {   // check for new chars in words
                    FCItem fic = await CheckForCharsInWord(fi.Key);
                    if (fic != null)
                        return fic;
                }
                FCItem fir = CheckForRadicalsInWord(fi.Key);
                if (fir != null)
                    return fir;
            }
            return null;
        }

        // for texts besides Builtin
        public virtual Guid GetTextID()
        {
            return Guid.Empty;
        }

        /// <summary>
        /// For each character of the word that is not yet a Hanzi or Words key, builds a Hanzi item
        /// with count 0 and this text's ID. This happens only when the current mode shows hanzi.
        /// The first item that AddItemIsPermissible accepts is returned.
        /// </summary>
        private async Task<FCItem> CheckForCharsInWord(string word)
        {
            char[] warr = word.ToCharArray();
            for (int i = 0; i < warr.Length; i++)
            {
                char c = warr[i];
                if (!Items.Any(n =>
                {
                    return n.Key == c.ToString() && (n.Group == FlashcardGroups.Hanzi || n.Group == FlashcardGroups.Words);
                }))
                {
                    if ((Mode == FCMode.Review && (FCSettings.Review.ShowHanzi)) ||
                        (Mode == FCMode.Text && FCSettings.Text.ShowHanzi))
                    {
                        FCItem fi = new FCItem(c, FlashcardGroups.Hanzi, 0, GetTextID());
                        if (await AddItemIsPermissible(fi))
                            return fi;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses only the component list of the first analysis entry for each character. A component
        /// qualifies when no Radicals item has it as key yet and it appears in Radicals4Display.
        /// The first qualifying component is returned as a new Radicals item with count 0.
        /// </summary>
        private FCItem CheckForRadicalsInWord(string word)
        {
            char[] warr = word.ToCharArray();
            for (int i = 0; i < warr.Length; i++)
            {
                char c = warr[i];
                // With radicals switched off, every character is skipped and the method always
                // returns null.
                if (!FCSettings.ShowRadicals)
                    continue;
                CharAnalysisEntry[] comps = Globals.CharAnalysis.GetEntry(c.ToString());
                if (comps == null || comps.Length == 0)
                    continue;
                if (comps[0].Components == null || comps[0].Components.Length == 0)
                    continue;
                char[] possRads = comps[0].Components;
                for (int k = 0; k < possRads.Length; k++)
                {
                    char rad = possRads[k];
                    if (!Items.Any(n => n.Key == rad.ToString() && n.Group == FlashcardGroups.Radicals))
                    {
                        if (Globals.CharAnalysis.Radicals4Display.Any(n => n.Item1.Contains(rad.ToString())))
                            if (rad != 59420 && rad != 65533 && rad != 65533)  // only radicals with images, avoid emojis in Symbol list
                            {
                                if (Globals.CharAnalysis.Radicals4Display.Any(n => n.Item1.Contains(rad.ToString())))
                                    return new FCItem(rad,
                                        FlashcardGroups.Radicals, 0, GetTextID());
                                else
                                    Globals.DoNothing();
                            }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the known lists in step with KnownTreshold. Because &amp;&amp; binds tighter than
        /// ||, the first block covers Hanzi items and single-character Words items. Such a Words
        /// item also passes the second block, so it can add to both counters.
        /// </summary>
        protected virtual async Task UpdateCurrItemHelper(bool correctAnswer, FCStats stats)
        {
            if (CurrItem.Group == FlashcardGroups.Hanzi || CurrItem.Group == FlashcardGroups.Words && CurrItem.Key.Length == 1)
            {
                // A correct answer at or above the threshold marks the item known. A wrong answer
                // only demotes when the count, already halved by UpdateCurrItem, has dropped below
                // the threshold.
                if (correctAnswer)
                {
                    if (CurrItem.CorrectAnswersCount >= FCSettings.KnownTreshold &&
                        !Settings.IsCharKnown(CurrItem.cKey))
                    {
                        await Settings.AddKnownChar(CurrItem.Key);
                        stats.CharsSetKnown.Add(CurrItem.cKey);
                        stats.CntSetKnown++;
                    }
                }
                else if (CurrItem.CorrectAnswersCount < FCSettings.KnownTreshold && Settings.IsCharKnown(CurrItem.cKey))
                {
                    await Settings.RemoveKnownChar(CurrItem.cKey, true);
                    stats.CharsSetUnknown.Add(CurrItem.cKey);
                    stats.CntSetUnknown++;
                }
            }
            if (CurrItem.Group == FlashcardGroups.Words)
            {
                if (correctAnswer)
                {
                    if (CurrItem.CorrectAnswersCount >= FCSettings.KnownTreshold &&
                        !(await KnownWordsList.DefInst.IsInListAsync(CurrItem.KeyTrad)))
                    {
                        await (new KnownWord(CurrItem.KeyTrad, CurrItem.KeySimpl, 
                            CurrItem.SampleSent)).AddToList(addKnownChar:true);
                        stats.WordsSetKnown.Add(CurrItem.Key);
                        stats.CntSetKnown++;
                    }
                }
                else if (CurrItem.CorrectAnswersCount < FCSettings.KnownTreshold)
                {
                    // Removal is counted only when the word was actually in the known-words list.
                    if (await KnownWordsList.DefInst.IsInListAsync(CurrItem.KeyTrad))
                    {
                        await KnownWord.RemoveFromList(CurrItem.KeyTrad, CurrItem.KeySimpl);
                        stats.WordsSetUnknown.Add(CurrItem.Key);
                        stats.CntSetUnknown++;
                    }
                }
            }
        }

        /// <summary>
        /// USE WITH CARE, mostly for debugging
        /// </summary>
        public static async Task DropTable()
        {
            try
            {
                await DB.dbConn.DropTableAsync<FCItem>();
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "DropTable");
            }
        }

        /// <summary>
        /// Indexes is not rebuilt here, so InitIndexes has to run before a weighted draw can pick
        /// the added item.
        /// </summary>
        protected async Task<bool> AddItemIfAppropriate(FCItem fi)
        {
            bool ok = await AddItemIsPermissible(fi);
            if (ok)
                Items.Add(fi);
            return ok;
        }

        /// <summary>
        /// Providing new question; result can be 'this'
        /// </summary>
        public async Task<Tuple<FCItem, bool>> GetNext() // item, no Items
        {
            // The bool in the result is true when no further new item could be added, or when an
            // error occurred. CurrIndex is set again from the returned item's position in Items.
            var res = await GetNextHelper();
            if (res != null && res.Item1 != null)
                try
                {
                    CurrIndex = Items.IndexOf(res.Item1);
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc, Logger.LogType.Error, "GetNext");
                }
            return res;
        }

        /// <summary>
        /// Order of choices: a pending new item, then possibly a freshly added item, then a
        /// weighted random pick among displayable items other than the current one.
        /// </summary>
        public async Task<Tuple<FCItem, bool>> GetNextHelper()
        {
            // An item that has never been answered always wins and is returned with the flag
            // false.
            FCItem fitmp = Items.FirstOrDefault(n => n.IsNewItem	);
            if (fitmp != null)
                return new Tuple<FCItem, bool>(fitmp, false);

            bool noItemsExist = false;
            try
            {
                // Counting stops once it passes MIN_ITEMS_COUNT, because only "more than the
                // minimum or not" matters.
                int itms = 0;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].CanDisplayItem(Mode))
                        itms++;
                    if (itms > MIN_ITEMS_COUNT)
                        break;
                }

                // A new item is tried when the deck is small, or when the last N recorded answers
                // were all correct, where N is AddNewAfterNCorrectAnswers. With N = 5 and answers
                // T,T,F,T,T,T, the last five still contain an F, so nothing is added. The window
                // keeps sliding until a clean run appears.
                if (itms <= MIN_ITEMS_COUNT || 
                    RecentAnswers.Count >= FCSettings.AddNewAfterNCorrectAnswers)
                {
                    bool doAdd = true;
                    if (itms <= MIN_ITEMS_COUNT)
                        doAdd = true;
                    else
                    {
                        for (int i = Math.Max(0, RecentAnswers.Count - FCSettings.AddNewAfterNCorrectAnswers);
                                i < RecentAnswers.Count; i++)
                        {
                            if (!RecentAnswers[i])
                                doAdd = false;
                        }
                    }
                    if (doAdd)
                    {
                        // Cleared before asking for an item, so even a failed attempt starts a
                        // fresh run of answers.
                        RecentAnswers = new List<bool>();
                        // A null result sets noItemsExist, which later lets the redraw loop stop
                        // instead of retrying forever.
                        FCItem fi = await GetNewItem();
                        if (fi != null)
                        {
                            Items.Add(fi);
                            CurrIndex = Items.IndexOf(fi);
                            // Items grew, so the cumulative weights must be rebuilt before any
                            // later draw.
                            InitIndexes();
                            return new Tuple<FCItem, bool>(Items[CurrIndex], false);
                        }
                        else
                            noItemsExist = true;
                    } 
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "GetNextHelper");
                // On any error CurrIndex falls back to 0 and no item is returned.
                CurrIndex = 0;
                return new Tuple<FCItem, bool>(null, true);
            }
            try
            {
                if (Indexes == null || Indexes.Count == 0)
                    return new Tuple<FCItem, bool>(null, true);
                // Picks the first index whose cumulative weight exceeds the draw. With Indexes
                // 100, 150 and 162.5 and a draw of 120, item 1 is chosen.
                double max = Indexes.Last();
                rnd = new Random().NextDouble() * max;
                int i1 = 0;
                for (int i2 = 0; i2 < Indexes.Count; i2++)
                {
                    if (rnd < Indexes[i2])
                    {
                        i1 = i2;
                        break;
                    }
                }
                // Repeating the current card or picking a hidden one triggers a new draw through
                // GetNext, and each redraw may again try to add an item. The loop ends with null
                // only when no new item exists and every other item is hidden, or there is just
                // one item.
                if (i1 == CurrIndex || !Items[i1].CanDisplayItem(Mode))      
                {
                    if (noItemsExist)       
                    {
                        if (Items.Count == 1 || Items.Where((n, i) => i != CurrIndex).All(n => !n.CanDisplayItem(Mode)))
                        {
                            return new Tuple<FCItem, bool>(null, true);
                        }
                    }
                    return await GetNext();
                }
                else
                {
                    CurrIndex = i1;
                    return new Tuple<FCItem, bool>(Items[i1], noItemsExist);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "GetNextHelper");
                CurrIndex = 0;
                return new Tuple<FCItem, bool>(null, true);
            }
        }

        /// <summary>
        /// Creates the FCItem table through the same shared connection that DB returns. Errors are
        /// only logged.
        /// </summary>
        public virtual async Task CreateTable()
        {
            try
            {
                await DSDatabase.Database.dbConn.CreateTableAsync<FCItem>();
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "CreateTable");
            }
        }

        /// <summary>
        /// A correct answer on an answered item adds one to its count, and a wrong one halves it
        /// using integer division. The result is then raised to at least 1, for example 5 becomes
        /// 2, and 1 becomes 0 and then 1 again. A new item's first answer resets it to 0 whatever
        /// the result. The item is saved before the known lists are updated, and Indexes is rebuilt
        /// last so its weight follows the new count.
        /// </summary>
        public async Task UpdateCurrItem(bool correctAnswer, FCStats stats)
        {
            try
            {
                if (!DoUpdateItems)
                    return;
                RecentAnswerDates.Add(DateTime.Now);
                RecentAnswers.Add(correctAnswer);
                CurrItem.AnswerDates.Add(DateTime.Now);
                CurrItem.Answers.Add(correctAnswer);
                stats.TotalCnt++;

                if (correctAnswer)
                {
                    stats.CorrectCnt++;
                    if (!CurrItem.IsNewItem)
                        CurrItem.CorrectAnswersCount++;
                }
                else
                    CurrItem.CorrectAnswersCount = CurrItem.CorrectAnswersCount / 2;
                if (CurrItem.CorrectAnswersCount <= 0)
                    CurrItem.CorrectAnswersCount = 1;
                if (CurrItem.IsNewItem)
                {   // only do this after 1st attempt
                    CurrItem.CorrectAnswersCount = 0;
                    CurrItem.IsNewItem = false;
                }
                await Save(CurrItem);
                await UpdateCurrItemHelper(correctAnswer, stats);
                InitIndexes();
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "UpdateCurrItem");
            }
        }

		/// <summary>
		/// Runs in one transaction that deletes every row of this group and inserts the current
		/// Items, so the table mirrors memory for the group. The false argument stops InsertAll
		/// from opening its own nested transaction.
		/// </summary>
		public async Task<bool> SaveAll()
        {
            try
            {
                await DB.dbConn.RunInTransactionAsync(conn =>
                {
                    conn.CreateTable<FCItem>();
                    conn.Table<FCItem>().Delete(n => n.Group == Group);
                    conn.InsertAll(Items, false);
                });
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "SaveAll");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Insert-or-replace relies on the item's primary key to overwrite the stored row.
        /// </summary>
        public async Task<bool> Save(FCItem it)
        {
            try
            {
                await DB.dbConn.InsertOrReplaceAsync(it);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "Save");
                return false;
            }
            return true;
        }

		// in-mem and db
		public async Task<bool> DeleteItem(FCItem it)
		{
			try
			{
                // The row is deleted first. The weight at the same position is removed next so
                // Indexes stays aligned with Items. If the item is not in Items, IndexOf gives -1
                // and RemoveAt throws, so the method returns false after the row is already gone.
                await DB.dbConn.DeleteAsync(it);
                Indexes.RemoveAt(Items.IndexOf(it));
                Items.Remove(it);
            }
			catch (Exception exc)
			{
				Logger.LogException(exc, Logger.LogType.Error, "DeleteItem");
				return false;
			}
			return true;
		}

		/// <summary>
		/// In-mem and in db
		/// </summary>
		public async Task<bool> DeleteAll()
        {
            // Deletes the stored rows of this group one at a time. Items and Indexes are not
            // changed by this code.
            try
            {
                await DB.dbConn.CreateTableAsync<FCItem>();
                var elems = await DB.dbConn.Table<FCItem>().Where(n => n.Group == Group).ToListAsync();
                foreach (var elem in elems)
				    await DB.dbConn.DeleteAsync(elem);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "DeleteAll");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works across all groups, deleting every row flagged as blocked.
        /// </summary>
        public static async Task<bool> DeleteBlocked()
        {
            try
            {
                await DB.dbConn.CreateTableAsync<FCItem>();
                var elems = await DB.dbConn.Table<FCItem>().Where(n => n.Blocked == true).ToListAsync();
                foreach (var elem in elems)
                    await DB.dbConn.DeleteAsync(elem);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, Logger.LogType.Error, "DeleteBlocked");
                return false;
            }
            return true;
        }

    }

	/// <summary>
	/// Session totals filled by UpdateCurrItem and UpdateCurrItemHelper. CntSetKnown and
	/// CntSetUnknown count characters and words together, so one single-character Words item can
	/// raise them by two.
	/// </summary>
	public class FCStats
	{
		public List<Char> CharsSetKnown { get; } = new List<Char>();
		public List<Char> CharsSetUnknown { get; } = new List<Char>();
		public List<String> WordsSetKnown { get; } = new List<String>();
		public List<String> WordsSetUnknown { get; } = new List<String>();
		public int CorrectCnt { get; set; }
        public int TotalCnt { get; set; }
        public int CntSetKnown { get; set; }
        public int CntSetUnknown { get; set; }
	}
}
