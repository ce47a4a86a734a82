/*
 * Builds the review deck from stored flashcards plus items made from the user's known characters,
 * known words and starred words. Every candidate passes a filter that skips chosen HSK levels,
 * duplicates and, in starred-only mode, unstarred keys. InitList runs the radical, hanzi and word
 * loaders in that order. Each loader sets the shared _group before calling LoadList, because
 * LoadList's query filters on Group. Indexes are built only after all groups are loaded.
 */
using TorlaDex.UI.Flashcards.Config;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.Flashcards.Data
{
    public class ReviewFlashcardItemsCollection : FlashcardItemsCollection
    {
        /// <summary>
        /// Group currently being loaded; it is read by Group and therefore by LoadList's query.
        /// </summary>
        FlashcardGroups _group;

        public ReviewFlashcardItemsCollection()
        {
            Mode = FCMode.Review;
        }

        protected override FlashcardGroups Group { get { return _group; } }

        protected async override Task LoadList()
        {
            try
            {
                await DB.dbConn.CreateTableAsync<FCItem>();
                // Only rows of the current group are read, and each goes through the same
                // AddItemIfAppropriate filter as generated items. An error is logged and keeps the
                // items loaded before it.
                var result = await DB.dbConn.Table<FCItem>().Where(n => n.Group == Group && n.TextID == Guid.Empty).ToListAsync();
                foreach (var item in result)
                    await AddItemIfAppropriate(item);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "LoadList");
            }
        }

        public async override Task InitList()
        {
            // Clearing first lets each call rebuild the deck from scratch.
            Items.Clear();
            if (FCSettings.ShowRadicals)
                await InitRadicalsList();
            if (FCSettings.Review.ShowHanzi)
                await InitHanziList();
            if (FCSettings.ShowWords)
                await InitWordList();
            this.InitIndexes();
        }

        async Task InitRadicalsList()
        {
            _group = FlashcardGroups.Radicals;
            await LoadList();
        }

        async Task InitHanziList()
        {
            _group = FlashcardGroups.Hanzi;
            await LoadList();
            var knownChars = Settings.KnownChars.ToCharArray();
            for (int i = 0; i < knownChars.Length; i++)
                if (Items.Count == 0 || !Items.Any(n => n.cKey == knownChars[i] && n.Group == FlashcardGroups.Hanzi))
                {
                    var c = knownChars[i];
                    if (!Globals.MiniDict.ContainsEntry(c))
                        continue;
                    var mde = Globals.MiniDict.GetEntry(c);
                    var pos = Model.Hanzi.FrequencyList.IndexOf(c);
                    // Earlier characters in KnownChars get a higher value. With 40 known chars, i
                    // = 0 adds 5, i = 20 adds 2 and i = 39 adds 0 to KnownTreshold. Lists of 20 or
                    // fewer characters use KnownTreshold alone.
                    int threshold = (int)((1 - (double)i / knownChars.Length) * 5) + FCSettings.KnownTreshold;
                    if (knownChars.Length <= 20)
                        threshold = FCSettings.KnownTreshold;
                    FCItem fi = new FCItem(c, FlashcardGroups.Hanzi, threshold, null);
                    if (pos >= 0)
                        await AddItemIfAppropriate(fi);
                    else
                        Logger.LogError($"Char {c} nicht in FrequencyList gefunden", false);
                }
        }

        async Task InitWordList()
        {
            _group = FlashcardGroups.Words;
            await LoadList();
            // Keeps only words whose KeyTS characters are all hanzi.
            var knownWords = (await Model.KnownWordsList.DefInst.LoadList()).Where(n => n.KeyTS.ToCharArray().All(c => Model.Hanzi.ContainsHanzi(c.ToString()))).ToList();
            foreach (var word in knownWords)
            {
                FCItem fi = new FCItem(word.Key, word.KeySimpl, FlashcardGroups.Words, FCSettings.KnownTreshold, null, -1, word.Sentence);
                await AddItemIfAppropriate(fi);
            }
            var starredWords = (await Model.StarredWordsList.DefInst.LoadList()).Where(n => n.KeyTS.ToCharArray().All(c => Model.Hanzi.ContainsHanzi(c.ToString())));
            foreach (var word in starredWords)
            {
                // Starred words get 0 in place of KnownTreshold. A starred word already added as a
                // known word is rejected as a duplicate, so the known entry stays.
                FCItem fi = new FCItem(word.Key, word.KeySimpl, FlashcardGroups.Words, 0, null, -1, word.Sentence);
                await AddItemIfAppropriate(fi);
            }
        }

        protected async override Task<bool> AddItemIsPermissible(FCItem fi)
        {
            // Checks the HSK lists at indices below DontShowAtOrBelowHSK, so a setting of 2 checks
            // indices 0 and 1. Radicals are never filtered by this loop.
            for (int i = 0; i < FCSettings.Review.DontShowAtOrBelowHSK; i++)
            {
                if (fi.Group == FlashcardGroups.Hanzi && Model.HSK.DefInst.HSKHanzi[i].Contains(fi.Key))
                    return false;
                if (fi.Group == FlashcardGroups.Words && Model.HSK.DefInst.HSKWordsInText[i].Contains(fi.Key))
                    return false;
            }
            // Keys are compared across all groups, so a key present in any group blocks another
            // item with the same key.
            if (Items.Any(n => n.Key == fi.Key))
                return false;
            if (!Model.StarredWordsList.DefInst.IsInListSync(fi.Key) && FCSettings.Review.ItemsToShow == FCSettings.ShowItemsMode.StarredOnly)
                return false;
            return true;
        }
    }
}
