/*
 * Builds text-mode flashcards from the words of one saved text. The constructor fixes the word
 * list, with each word paired with its sentence index. InitList then loads this text's stored word
 * cards from the database and tries to fill up toward seven cards with GetNewItem. GetNewItem
 * walks the list in order and returns the first dictionary word not yet held that passes the
 * starred/all settings and AddItemIsPermissible. When a review marks the current word known, the
 * word is detached from the text and dropped from the in-memory lists.
 */
using System;
using System.Linq;
using TorlaDex.Model;
using TorlaDex.UI.Flashcards.Config;
using TorlaDex.UI.VocabListAndHelpers;
using System.Threading.Tasks;

namespace TorlaDex.UI.Flashcards.Data
{
    public class TextFCItemsCollection : FlashcardItemsCollection
    {
        private SavedText TheText { get; }
        /// <summary>
        /// Pairs of word and sentence index, in text order; GetNewItem scans it from the start on
        /// each call.
        /// </summary>
        private Tuple<string, int>[] Wordlist { get; }
        /// <summary>
        /// Highest sentence index of any word added so far; only ever raised, through
        /// SetAddedWordsUpToSentIdxToMax.
        /// </summary>
        private int _addedWordsUpToSentIdx;
        /// <summary>
        /// Set to Words by InitWordList before LoadList runs, since LoadList filters stored cards
        /// by Group.
        /// </summary>
        private FCGroups _group;

        protected override FCGroups Group => _group;

        public int AddedWordsUpToSentIdx => _addedWordsUpToSentIdx;

        public TextFCItemsCollection(SavedText st)
        {
            Mode = FCMode.Text;
            TheText = st;
            
            // When set, only words up to the annotation's current sentence are offered.
            if (FCSettings.Text.OnlyAddItemsUpToCurrPos)
            {
                Wordlist = TheText.GetTextWordListUpToPos(Annotation.CurrSentenceIdx);
            }

            else
            {
                    Wordlist = TheText.GetTextWordListSentNrs();
            }



        }

        private void SetAddedWordsUpToSentIdxToMax(int value)
        {
            // Never lowers the value: after 5 and then 3, it stays 5.
            _addedWordsUpToSentIdx = Math.Max(value, _addedWordsUpToSentIdx);
        }

        private async Task<bool> ItemIsInReviewList(FCItem item)
        {
            try
            {
                // Ensures the table exists before it is queried.
                await DB.dbConn.CreateTableAsync<FCItem>();
                // True when any stored card shares the item's group and this text's ID; errors are
                // logged and give false.
                var resultCount = await DB.dbConn.Table<FCItem>().Where(n => (int)n.Group == (int)item.Group && n.TextID == TheText.ID).ToListAsync();
                return resultCount.Count > 0;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ItemIsInReviewList");
                return false;
            }
        }

        public override async Task<FCItem> GetNewItem()
        {
            int sentIdx = -1;
            foreach (var wordSent in Wordlist)
            {
                string w = wordSent.Item1;
                sentIdx = wordSent.Item2;
                if (!string.IsNullOrEmpty(w))
                {
                    // Words already held as a Key are skipped, so each call yields a new word; the
                    // item is not added here, since callers add it.
                    if (!Items.Any(n => n.Key == w))
                    {
                        if (Globals.MiniDict.ContainsEntry(w))
                        {
                            var mde = Globals.MiniDict.GetEntry(w);
                            if (mde != null)
                            {
                                // StarredOnly checks the starred list, All asks ShouldAddToList,
                                // and any other mode rejects the word.
                                bool svr = FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.StarredOnly ? StarredWordsList.DefInst.IsInListSync(w) 
                                : (FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.All 
                                   && await VocabPageViewModel.ShouldAddToList(false, null, mde));
                                if (svr)
                                {
                                    await VocabPageViewModel.ShouldAddToList(false, null, mde);
                                    string key = w;
                                    var ret = new FCItem(key, FCGroups.Words, 0, TheText.ID, sentIdx, Annotation.GetSentenceFullLine(sentIdx));
                                    if (ret.CanDisplayItem(FCMode.Text) && await AddItemIsPermissible(ret))
                                    {
                                        // Records how far into the text words have been taken.
                                        SetAddedWordsUpToSentIdxToMax(sentIdx);
                                        return ret;
                                    }
                                }
                            }
   
                        }
                    }
                }
            }

            // Null when no remaining word qualifies.
            return null;
        }

        public override async Task InitList()
        {
            Items.Clear();
            await InitWordList();
            InitIndexes();
            var mod = Items.Where(n => n.IsNewItem || n.CorrectAnswersCount == 0).ToArray();
        }



        private async Task InitWordList()
        {
            // Must be set before LoadList so the Group filter selects word cards.
            _group = FCGroups.Words;
            await LoadList();
            int i = Items.Count;
            // Counts attempts, not additions: with 4 cards loaded, GetNewItem is tried 3 times,
            // and a null or rejected item still uses up an attempt.
            while (i < 7)
            {
                try
                {
                    var itm = await GetNewItem();
                    if (itm != null)
                    {
                        bool added = await AddItemIfAppropriate(itm);
                        if (added)
                            SetAddedWordsUpToSentIdxToMax(itm.SentIdx);

                    }
                    
                }
                catch (Exception ex)
                {
                    // A failure is logged and the loop moves on to the next attempt.
                    Logger.LogException(ex, Logger.LogType.Error, "InitWordList");
                }
                i++;

            }
        }

        public override Guid GetTextID()
        {
            return TheText.ID;
        }

        protected override async Task LoadList()
        {
            try
            {
                await DB.dbConn.CreateTableAsync<FCItem>();
                // Only cards of the current group that belong to this text are loaded, each
                // passing through AddItemIfAppropriate.
                var items = await DB.dbConn.Table<FCItem>().Where(n => (int)n.Group == (int)Group && n.TextID == TheText.ID)
                    .ToListAsync();
                foreach (var it in items)
                    await AddItemIfAppropriate(it);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "LoadList");
            }

        }


        protected override async Task<bool> AddItemIsPermissible(FCItem fi)
        {
            if (string.IsNullOrEmpty(fi.Key))
                return false;
            var mde = Globals.MiniDict.GetEntry(fi.Key);
            if (mde == null)
                return false;
            bool svr;
            if (FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.All)
            {
                svr = await VocabPageViewModel.ShouldAddToList(false, null, mde);
                // Definitions from GT pass only if the setting allows them, and a definition still
                // loading via GT never passes.
                svr &= FCSettings.Text.ShowWordsFromGT || !mde.DefFromGT;
                svr &= !mde.LoadingDefViaGT;
            }
            else
                svr = await StarredWordsList.DefInst.IsInListAsync(fi.Key);

            // A word in the known list is refused even if it is starred or otherwise accepted.
            if (KnownWordsList.DefInst.IsInListSync(fi.Key))
                return false;
            return svr;
        }

        protected override async Task UpdateCurrItemHelper(bool correctAnswer, FlashcardStats stats)
        {
            await base.UpdateCurrItemHelper(correctAnswer, stats);
            if (stats.WordsSetKnown.Contains(CurrItem.Key))
            {
                // Clearing TextID saves the card detached from this text, so LoadList's TextID
                // filter no longer loads it here.
                CurrItem.TextID = Guid.Empty;
                await Save(CurrItem);
                // Removes the entry at CurrIndex from both Indexes and Items.
                Indexes.RemoveAt(CurrIndex);
                Items.RemoveAt(CurrIndex);
            }
        }
    }
}
