using TorlaDex.Model;
using TorlaDex.UI.Flashcards.Config;
using SQLite;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.Flashcards.Data
{
    public class TextFlashcardItemsCollection : FlashcardItemsCollection
    {
        SavedText TheText { get; }

        Tuple<string, int>[] Wordlist { get; }

        // We save the sentence number up to which we added words, so we re-start off that sentence 
        private int _addedWordsUpToSentIdx;

        private FlashcardGroups _group;
        protected override FlashcardGroups Group => _group; // Text fc collections are always "word"-based, no matter whether it's characters or words that are shown

        public int AddedWordsUpToSentIdx => _addedWordsUpToSentIdx;

        public TextFlashcardItemsCollection(SavedText st) : base()
        {
            Mode = FCMode.Text;
            TheText = st;

            // This is all text's words - np. A text's words are always displayed separately, no matter how common they are (it's on the text screen)
            // Setting this here explicitly to null makes sure we use all available words...
            if (FCSettings.Text.OnlyAddItemsUpToCurrPos)
                Wordlist = TheText.GetTextWordListUpToPos(Annotation.CurrSentenceIdx, null); 
            else Wordlist = TheText.GetTextWordListSentNrs();
        }

        private void SetAddedWordsUpToSentIdxToMax(int value)
        {
            _addedWordsUpToSentIdx = Math.Max(value, _addedWordsUpToSentIdx);
        }

        private async Task<bool> ItemIsInReviewList(FCItem item)
        {
            try
            {
                // If item doesn't exist in review list...
                await DB.dbConn.CreateTableAsync<FCItem>();
                var group = item.Group;
                var dbKey = item.DBKey;
                return (await DB.dbConn.Table<FCItem>().Where(n => n.Group == group && n.DBKey == dbKey && n.TextID == Guid.Empty).ToListAsync()).Count > 0;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ItemIsInReviewList");
                return false;
            }
        }

        public override async Task<FCItem> GetNewItem()
        {
            var fc = await base.GetNewItem();
            if (fc != null)
            {
                if (!Settings.IsCharKnown(fc.Key) && !await ItemIsInReviewList(fc) && fc.CanDisplayItem(FCMode.Text))
                    return fc; // If it fulfils all requirements (and hasn't already been added outside this merhod) - return it
            }

            // Make sure we use different items each time
            int sentIdx = -1;

            foreach ((string word, int sentNr) in Wordlist)
            {
                sentIdx = sentNr;
                if (!Items.Any(n => n.Key == word) && Globals.MiniDict.ContainsEntry(word, true)) // Don't add item if we're already drawing it
                {
                    var me = Globals.MiniDict.GetEntry(word, true); // Don't use GetExactEntry - as "word" here may already be simp/trad specific (from annotation)
                    if (me != null)
                    {
                        if (BlockedWordsList.DefInst.IsInListSync(me.KeyTrad))
                            continue;
                        bool addWord = FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.StarredOnly && StarredWordsList.DefInst.IsInListSync(word);
                        if (!addWord && FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.All)
                            addWord = await TorlaDex.UI.VocabListAndHelpers.VocabPageViewModel.ShouldAddToList(false, null, me);
                        if (addWord)
                        {
                            SetAddedWordsUpToSentIdxToMax(sentIdx);
                            var fi = me.KeyForList.Length == 1 ? 
                                new FCItem(me.KeyForList, me.KeyForList, FlashcardGroups.Words, 0, TheText.ID, sentIdx, Annotation.GetSentenceFullLine(sentIdx))
                                : new FCItem(me.KeyTrad, me.KeySimpl, FlashcardGroups.Words, 0, TheText.ID, sentIdx, Annotation.GetSentenceFullLine(sentIdx));
                            if (fi.CanDisplayItem(FCMode.Text))
                                return fi;
                        }
                    }
                }

                // To be sure, we also add the individual characters into our review list text wise, in case it's set up that way...
                if (FCSettings.Text.ShowHanzi && FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.All && word.Length > 1)
                {
                    foreach (char ch in word)
                    {
                        if (!Settings.IsCharKnown(ch) && !Items.Any(n => n.Key == ch.ToString())) // Don't add item if we're already drawing it
                        {
                            var me = Globals.MiniDict.GetEntry(ch); // Don't use GetExactEntry - as "word" here may already be simp/trad specific (from annotation)
                            if (me != null)
                            {
                                SetAddedWordsUpToSentIdxToMax(sentIdx);
                                string key = Settings.Traditional ? me.KeyTrad : me.KeySimpl;
                                var fi = new FCItem(key, key, FlashcardGroups.Words, 0, TheText.ID, sentIdx, Annotation.GetSentenceFullLine(sentIdx));
                                if (fi.CanDisplayItem(FCMode.Text))
                                    return fi;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public override async Task InitList()
        {
            Items.Clear();
            await InitWordList();
            InitIndexes();
        }

        private async Task InitWordList()
        {
            _group = FlashcardGroups.Words;
            await LoadList();
            int idx = Items.Count;
            while (idx < 7)
            {
                try
                {
                    FCItem itm = await GetNewItem();
                    if (itm != null && await AddItemIfAppropriate(itm))
                    {
                        SetAddedWordsUpToSentIdxToMax(itm.SentIdx);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, "InitWordList");
                }
                idx++;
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
                var savedItems = await DB.dbConn.Table<FCItem>().Where(n => n.Group == Group && n.TextID == TheText.ID).ToListAsync();
                foreach (var fi in savedItems)
                {
                    if (await AddItemIfAppropriate(fi))
                    {
                        SetAddedWordsUpToSentIdxToMax(fi.SentIdx);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "LoadList");
            }
        }

        protected override async Task<bool> AddItemIsPermissible(FCItem fi)
        {
            var mde = Globals.MiniDict.GetEntry(fi.Key, true); // Don't use GetExactEntry here - key might be simp/trad specific already
            if (mde == null)
                return false; // Item is not in dictionary - forget it

            // Possibility to show vocab list words which aren't Starred
            bool isInVocab;
            if (FCSettings.Text.ItemsToShow == FCSettings.ShowItemsMode.All)
                isInVocab = await TorlaDex.UI.VocabListAndHelpers.VocabPageViewModel.ShouldAddToList(false, null, mde);
            // Default: Only show starred vocab list items
            else isInVocab = await StarredWordsList.DefInst.IsInListAsync(fi.KeyTrad);

            // Known words must not be shown (even if they fulfil the above criteria)
            if (KnownWordsList.DefInst.IsInListSync(fi.Key))
                return false;
            if (fi.Key.Length == 1 && Settings.IsCharKnown(fi.Key)) // All characters have this character flashcard group - np, don't show e.g. 试 on the words tab bc it's known
                return false;

            return isInVocab;
        }

        protected override async Task UpdateCurrItemHelper(bool correctAnswer, FCStats stats)
        {
            // For characters only (for now): See if FC character or word is known and remove item from the CurrItems.ItemsList - we don't want to show it anymore
            await base.UpdateCurrItemHelper(correctAnswer, stats);
            if (CurrItem.Key.Length == 1 && stats.CharsSetKnown.Contains(CurrItem.cKey) || stats.WordsSetKnown.Contains(CurrItem.Key))
            {
                CurrItem.TextID = Guid.Empty;
                await Save(CurrItem); // Remove from savedItems list --- that way, if you are in your review list, it can be reviewed in the next "round" - just not after it has been removed it from the current one, and restarted the app!

                Indexes.RemoveAt(CurrIndex);
                Items.RemoveAt(CurrIndex);
            }
        }
    }
}
