/*
 * Builds and keeps the rows of a vocab list: one word list for the vocab page, the known-word or
 * starred-word lists, or the words of one sentence. The static factories and
 * SetAsSentencePageViewModel hook the static OnKnown/OnStarred callbacks of the custom cell
 * classes to this instance's ToggleKnown/ToggleStarred. Those methods change the stored lists and
 * then update every matching row in Entries. Init, InitKnownWordsList and InitStarredWordsList
 * each replace Entries with a new collection. Init filters words through ShouldAddToList, collects
 * readings that are not shown as alternate-reading text, and finally sorts by the configured
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace TorlaDex.UI.VocabListAndHelpers
{
    /// <summary>
    /// gives back a list for vocab, starredList, knownList or for an EditVocabSentencePage. 
    /// the VocabPage and EditVocabSentencePage use CustomCellVocab.xaml.cs and CustomCellVocavSentence.xaml.cs respectively
    /// </summary>
    public class VocabPageViewModel
    {
		/// <summary>
		/// Public field that is reassigned, not cleared, by every Init method and by the sorting in
		/// Init, so a reference taken before those calls keeps pointing at the old collection.
		/// </summary>
		public ObservableCollection<FormattedDictEntry> Entries = new ObservableCollection<FormattedDictEntry>();

        public VocabPageViewModel() {}
       

        /// <summary>
        /// The callbacks are static members of CustomCellVocabSentencePage, so the most recent call
        /// wins for all cells of that type. Passing Invisible makes ToggleKnown/ToggleStarred
        /// toggle the stored state. Starring a word reports known = false, matching ToggleStarred,
        /// which clears the known state of the starred rows.
        /// </summary>
        public void SetAsSentencePageViewModel(Action<bool, string> onSetKnown)
        {
            CustomCellVocabSentencePage.OnKnown = async (keyTrad, keySimpl, sentence) =>
            {
                var isKnown = await ToggleKnown(keyTrad, keySimpl, sentence, PELMETRAKnownIcon.KnownStates.Invisible);
                onSetKnown(isKnown, Globals.GetKeyForList(keyTrad, keySimpl));
            };
            CustomCellVocabSentencePage.OnStarred = async (keyTrad, keySimpl, sentence) =>
            {
                var isStarred = await ToggleStarred(keyTrad, keySimpl, sentence, PELMETRAStarIcon.StarredStates.Invisible);
                if (isStarred) onSetKnown(false, Globals.GetKeyForList(keyTrad, keySimpl));
            };
        }

        /// <summary>
        /// Sets the static callbacks of CustomCellVocabVocabList; a later GetKnownWordsViewModel
        /// call replaces OnKnown for that same cell class with its own instance.
        /// </summary>
        public static VocabPageViewModel GetVocabPageViewModel()
        {
            var vm = new VocabPageViewModel();
            CustomCellVocabVocabList.OnKnown = async (keyTrad, keySimpl, sentence) => await vm.ToggleKnown(keyTrad, keySimpl, sentence, PELMETRAKnownIcon.KnownStates.Invisible);
            CustomCellVocabVocabList.OnStarred = async (keyTrad, keySimpl, sentence) => await vm.ToggleStarred(keyTrad, keySimpl, sentence, PELMETRAStarIcon.StarredStates.Invisible);
            return vm;
        }

        /// <summary>
        /// Only OnKnown is wired here, so any OnStarred handler set earlier on
        /// CustomCellVocabVocabList stays in place.
        /// </summary>
        public static VocabPageViewModel GetKnownWordsViewModel()
        {
            var vm = new VocabPageViewModel();
            CustomCellVocabVocabList.OnKnown =  async (keyTrad, keySimpl, sentence) => await vm.ToggleKnown(keyTrad, keySimpl, sentence, PELMETRAKnownIcon.KnownStates.Invisible);
            return vm;
        }


        /// <summary>
        /// Wires only the starred callback, on CustomCellStarredList.
        /// </summary>
        public static VocabPageViewModel GetStarredWordsViewModel()
        {
            var vm = new VocabPageViewModel();
            CustomCellStarredList.OnStarred = async (keyTrad, keySimpl, sentence) => await vm.ToggleStarred(keyTrad, keySimpl, sentence, PELMETRAStarIcon.StarredStates.Invisible);
            return vm;
        }


        /// <summary>
        /// The state picks the action: Invisible toggles the stored entry and uses ListToggle's
        /// result, Known adds it, and any other value removes it. The return value is the resulting
        /// known state.
        /// </summary>
        public async Task<bool> ToggleKnown(string keyTrad, string keySimpl, string sentence, PELMETRAKnownIcon.KnownStates state = PELMETRAKnownIcon.KnownStates.Invisible, bool removeAndReInsertLVI = false)
        {
            bool known;
            if (state == PELMETRAKnownIcon.KnownStates.Invisible) known = await new KnownWord(keyTrad, keySimpl, sentence).ListToggle();
            else if (state == PELMETRAKnownIcon.KnownStates.Known) { await new KnownWord(keyTrad, keySimpl, sentence).AddToList(true); known = true; } 
            else { await KnownWord.RemoveFromList(keyTrad, keySimpl); known = false; }

            // The hint is shown only for multi-character words. The second hint is tried only when
            // the first Show call returns false and Settings.SetCharsKnownAtSetWordKnown is on.
            if (known && keyTrad.Length > 1)
            {
                if (!PELMETRATutorialToast.Show("VocabRemoved", "This word is now marked as known and will not be shown in your vocab-list again. If you forget the word" +
                        " just tap it in the text to see it's definition", false) && Settings.SetCharsKnownAtSetWordKnown && keyTrad.Length > 1)
                        PELMETRATutorialToast.Show("VocabRemoved2", "All characters in a word are automatically set as known if you set the word as known." +
                       "\r\nThis can be changed in the settings.", false);
            }

            // A row matches by OriginalKey, by KeyTS, or by GrammarPointName for grammar points.
            // The loop does not stop at the first match, so every matching row is updated.
            string key = Globals.GetKeyForList(keyTrad, keySimpl);
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries[i].DictEntry.OriginalKey == key || Entries[i].DictEntry.KeyTS == key ||
                        (Entries[i].DictEntry.IsGrammarPoint && Entries[i].DictEntry.GrammarPointName == key))
                {
                    // With removeAndReInsertLVI the row is taken out and put back at the same
                    // index, so the collection raises a remove and an add for it instead of only
                    // the in-place state change. When it was the last row, the index equals Count
                    // after removal, so it is appended.
                    var fde = Entries[i];
                    // it can happen that the word is to be hidden now, but the vocab collection knows no entry for that. In that case: do nothing.
                    if (removeAndReInsertLVI) Entries.RemoveAt(i);
                    fde.SetKnownState(known);
                    // A row marked known also loses its star, so known and starred are never both
                    // set on a row by this method.
                    if (known) fde.SetStarredState(false);
                    
                    if (removeAndReInsertLVI)
                    {
                        if (i == Entries.Count) Entries.Add(fde);
                        else Entries.Insert(i, fde);
                    }
                }
            }
            return known;
        }

        /// <summary>
        /// Same shape as ToggleKnown: Invisible toggles, Starred adds, and anything else deletes
        /// from StarredWordsList. Rows are matched the same way, and starring clears the known
        /// state.
        /// </summary>
        public async Task<bool> ToggleStarred(string keyTrad, string keySimpl, string sentence, PELMETRAStarIcon.StarredStates state = PELMETRAStarIcon.StarredStates.Invisible)
        {
            bool isStarred;
            if (state == PELMETRAStarIcon.StarredStates.Invisible) isStarred = await new StarredWord(keyTrad, keySimpl, sentence).ListToggle();
            else if (state == PELMETRAStarIcon.StarredStates.Starred) { await new StarredWord(keyTrad, keySimpl, sentence).AddToList(); isStarred = true; }
            else { await StarredWordsList.DefInst.Delete(new StarredWord(keyTrad, keySimpl, sentence)); isStarred = false; }

            string key = Globals.GetKeyForList(keyTrad, keySimpl);
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries[i].DictEntry.OriginalKey == key || Entries[i].DictEntry.KeyTS == key ||
                        (Entries[i].DictEntry.IsGrammarPoint && Entries[i].DictEntry.GrammarPointName == key))
                {
                    var fde = Entries[i];
                    // it can happen that the word is to be starred now, but the vocab collection knows no entry for that. In that case: do nothing.
                    fde.SetStarredState(isStarred);
                    if (isStarred) fde.SetKnownState(false);
                }
            }
            return isStarred;
        }

        /// <summary>
        /// Column-title row built from plain text; it is returned to the caller and not added to
        /// Entries.
        /// </summary>
        public FormattedDictEntry GetHeader()
        {
            var header = new FormattedDictEntry
            {
                Key = new FormattedString { Spans = { new Span { Text = "Word"} } },
                Pinyin = new FormattedString { Spans = { new Span { Text = "Pinyin" } } },
                Hsk = "HSK",
                Freq = "Freq",
                Definition = "Definition",
            };
            return header;
        }


        /// <summary>
        /// Returns false when a row with the same OriginalKey is already present. Otherwise it adds
        /// every non-extended DB entry with its current star state, using the current row count as
        /// index. Exceptions are logged and the result is still true.
        /// </summary>
        public async Task<bool> AddEntries(MiniDictEntry toAdd)
        {
            try {
                if (Entries.Where(n => n.DictEntry.OriginalKey == toAdd.OriginalKey).Count() > 0) return false; // no need to remove, it is added anyways

                var l = await toAdd.GetEntriesFromDB(true, false);
                foreach (var de in l.Where(n => !n.IsExtendedEntry))
                {
                    var starred = await StarredWordsList.DefInst.IsInListAsync(de.Key);
                    Entries.Add(new FormattedDictEntry(de, Entries.Count, null, starred, false, false));
                }
            }catch(Exception ex) { Logger.LogException(ex, Logger.LogType.Error, "AddEntries"); }
            return true;
        }

        /// <summary>
        /// The matches are copied with ToList first, because removing from Entries while
        /// enumerating it directly would throw.
        /// </summary>
        public void RemoveEntries(MiniDictEntry toRemove)
        {
            foreach (var fde in Entries.Where(n => n.DictEntry.OriginalKey == toRemove.OriginalKey).ToList())
                Entries.Remove(fde);
        }

        /// <summary>
        /// Replaces the collection instead of clearing it; rows held by the old instance are
        /// untouched.
        /// </summary>
        public void InitEmptyList()
        {
            Entries = new ObservableCollection<FormattedDictEntry>();
        }

        /// <summary>
        /// Returns the words that pass ShouldAddToList, in input order, each OriginalKey at most
        /// once. Both accepted and rejected keys go into unknownVocab, which also serves as the
        /// exclusion list. Example: for [A, B, A] with only A passing, the result is [A] and the
        /// second A is skipped without another check. With firstWordOnly the method returns as soon
        /// as one word passes.
        /// </summary>
        public async static Task<List<MiniDictEntry>> GetVocabList(List<MiniDictEntry> vocabList, bool firstWordOnly = false)
        {
            var ret = new List<MiniDictEntry>();

            var unknownVocab = new List<string>();
            foreach (var word in vocabList)
            {
                try
                {
                    if (unknownVocab.Contains(word.OriginalKey)) continue;  // if a word occurs twice, just skip it. Ex: In Baby's First Trot the word 'gebückt' occurs twice
                    if (await ShouldAddToList(false, unknownVocab, word))
                    { 
                        ret.Add(word);
                        if (firstWordOnly) return ret;
                    }

                    // Not reached when the check throws, so a key that failed with an exception
                    // can be checked again if it occurs later.
                    unknownVocab.Add(word.OriginalKey);
                }
                catch (Exception ex) { Logger.LogException(ex, Logger.LogType.Error, "GetVocabList"); }
            }
            return ret;
        }




        /// <summary>
        /// Keeps only words learned on or after fromDate, comparing dates without time. Keys
        /// containing "*" are grammar points and get a grammar-point entry. Other keys are loaded
        /// only when MiniDict has KeyTS, and single-character entries are dropped unless
        /// includeChars is set. cnt numbers the rows in order, across all words.
        /// </summary>
        public async Task InitKnownWordsList(DateTime fromDate, bool includeChars)
        {
            Entries = new ObservableCollection<FormattedDictEntry>();
            var knownWords = await KnownWordsList.DefInst.LoadList();
            int cnt = 0;
            foreach (var kw in knownWords)
            {
                if (kw.LearnedAt.Date < fromDate.Date) continue; // ignore this entry as it is too old
                if (kw.Key.Contains("*"))
                {
                    var de = DictEntry.GetGrammarPointDictEntry(kw);
                    Entries.Add(new FormattedDictEntry(de, cnt++, null, false, true, true) { StarredState = PELMETRAStarIcon.StarredStates.Invisible });
                }
                else if (Globals.MiniDict.ContainsEntry(kw.KeyTS)) //causes problems for some key combinations. ex: 看望 known, 看死了 starred.
                {
                    try
                    {
                        foreach (var fDict in await Globals.MiniDict.GetEntry(kw.KeyTS).GetEntriesFromDB(true, false))
                        {
                            if (includeChars || fDict.Key.Length > 1)
                                Entries.Add(new FormattedDictEntry(fDict, cnt++, null, false, true, true) { StarredState = PELMETRAStarIcon.StarredStates.Invisible });
                        }
                    }
                    catch (Exception ex) { Logger.LogException(ex, Logger.LogType.Error, "InitKnownWordsList"); }
                }
            }
        }

        /// <summary>
        /// Mirrors InitKnownWordsList with the same date filter and grammar-point handling. It
        /// passes the stored sentence to each row, marks every row Starred, and keeps single
        /// characters too.
        /// </summary>
        public async Task InitStarredWordsList(DateTime fromDate)
        {
            Entries = new ObservableCollection<FormattedDictEntry>();
            int cnt = 0;
            var starredWords = await StarredWordsList.DefInst.LoadList();
            foreach (var sw in starredWords)
            {
                if (sw.LearnedAt.Date < fromDate.Date) continue; // ignore this entry as it is too old

                if (sw.Key.Contains("*"))
                {
                    var de = DictEntry.GetGrammarPointDictEntry(sw);
                    Entries.Add(new FormattedDictEntry(de, cnt++, sw.SentenceHanzi, false, false, true) { StarredState = PELMETRAStarIcon.StarredStates.Starred });
                }
                else if (Globals.MiniDict.ContainsEntry(sw.KeyTS))
                {
                    try
                    {
                        foreach (var fDict in await Globals.MiniDict.GetEntry(sw.KeyTS).GetEntriesFromDB(true, false))
                            Entries.Add(new FormattedDictEntry(fDict, cnt++, sw.SentenceHanzi, false, false, true) { StarredState = PELMETRAStarIcon.StarredStates.Starred });
                    }
                    catch (Exception ex) { Logger.LogException(ex, Logger.LogType.Error, "InitStarredWordsList"); }
                }
            }
        }


        /// <summary>
        /// generates List of FormattedDictEntries, based on a list of MiniDictEntries. 
        /// Some Words are sorted out. Ex: Marked as known, or single chars
        /// </summary>
		/// <param name="showExtendedEntries">true for all entries supposed to be in the list, false for only the most frequent entries from jukuu</param>
		/// <param name="vocabList">all the words in a sentence</param>
        /// <param name="sentence">if the sentence is null, it will be searched in the annotated text</param>
        public async Task<bool> Init(List<MiniDictEntry> vocabList, bool showExtendedEntries, string sentence = null, 
            bool onlySamePinyin = false, bool showAllEntries = false, Action<string, int, int> showProgress = null)
        {
            // Grammar points found in the sentence are added before any word, so they come first
            // unless a sort is applied. When Annotation.DsText is set, the search runs on the
            // converted CharSent text, while the rows still get the given sentence.
            Entries = new ObservableCollection<FormattedDictEntry>();
            if (sentence != null)
            {
                var s = sentence;
                if (Annotation.DsText != null)
                {
                    var dsl = new DSTextLine(sentence);
                    s = dsl.CharSent;
                }


                foreach (var gp in TorlaDex.Model.Annotator.GrammarPatterns.GetGrammarPoints(s, vocabList))
                    Entries.Add(new FormattedDictEntry(gp, Entries.Count, sentence));
            }

            // Set to true as soon as any reading is moved into alternate-reading text instead of
            // getting its own row; this is the method's return value.
            var alternateReadings = false;

            // Holds Key when showExtendedEntries is set and OriginalKey otherwise, the same choice
            // ShouldAddToList uses for its exclusion check, so each word is handled once.
            List<string> existingEntries = new List<string>();
            
            int progress = 0;
            var searchSentence = sentence == null;
            foreach (var word in vocabList)
            {
                try
                {
                    // Progress is reported only for lists over 1000 words. It counts every word,
                    // including those skipped afterwards.
                    if (vocabList.Count > 1000)showProgress?.Invoke("Loading vocab list", ++progress, vocabList.Count);

                    // if there are two entries with multiple alternative readings (for example 便 bian2 and 便 bian4) this would crash. this is caused by the way i added the 'alternative pronounciations' by adding an entry to the first one in a row.

                    if (existingEntries.Contains(showExtendedEntries ? word.Key : word.OriginalKey)) continue;
                    
                    if (searchSentence) // search for the sentence that contains this word
                    {
                        // Reset for each word so the sentence found for an earlier word is not
                        // reused. The outer loop stops at the first annotated sentence containing
                        // an entry with the same Key; if none matches, the row gets null.
                        sentence = null;
                        for (int i = 0; i < Annotation.AnnSentences.Length && sentence == null; i++)
                        {
                            if (Annotation.AnnSentences[i] == null) continue; // not annotated yet: not on a shown page
                            foreach (var dictEntry in Annotation.AnnSentences[i])
                            {
                                if (dictEntry.Key == word.Key)
                                {
                                    sentence = Annotation.Sentences[i];
                                    break;
                                }
                            }
                        }
                    }


                    // Unless showAllEntries is set, a rejected word is still recorded, so later
                    // duplicates of it are skipped at once.
                    if (!showAllEntries && !await ShouldAddToList(showExtendedEntries, existingEntries, word))
                    {
                        existingEntries.Add(showExtendedEntries ? word.Key : word.OriginalKey);
                        continue;
                    }

                    var allPronDictEntries = await word.GetEntriesFromDB(true, false);

                    // Readings marked extended are dropped unless showExtendedEntries is set.
                    // allPronDictEntries still counts them for the single-reading checks below.
                    var l = allPronDictEntries.Where(n => showExtendedEntries ? true : !n.IsExtendedEntry).ToList();
                    var alternateReadingsString = "";
                    foreach (var fDict in l)
                    {
                        // readings that differ from the word's own reading are only listed as alternate readings
                        if (!(allPronDictEntries.Count != 1 && onlySamePinyin && word.AllowEntryHiding && !fDict.IsExtendedEntry &&
                            !((word.IsExtendedEntry && word.OriginalPinyin == fDict.Pinyin && word.OriginalTones == fDict.Tones) ||
                              (!word.IsExtendedEntry && word.Pinyin == fDict.Pinyin && word.Tones == fDict.Tones))))
                        {
                            // A word with a single reading is always added. Otherwise each reading
                            // is checked again, with isSubEntryCheck so that known grammar-point
                            // sub-entries are also excluded. The known state is looked up only
                            // when showAllEntries is set and is false otherwise.
                            if (allPronDictEntries.Count == 1 || showAllEntries || await ShouldAddToList(showExtendedEntries, existingEntries, fDict, true))
                            {
                                var key = (!fDict.IsGrammarPoint ? fDict.KeyForList : fDict.GrammarPointName);
                                var starredState = await StarredWordsList.DefInst.IsInListAsync(key);

                                bool knownState = false;
                                if (showAllEntries) knownState = await KnownWordsList.DefInst.IsInListAsync(key);

                                Entries.Add(new FormattedDictEntry(fDict, Entries.Count(), sentence, starredState, knownState));
                            }

                            continue;
                        }

                        // Reached only for a reading that is hidden: the word has several
                        // readings, onlySamePinyin and AllowEntryHiding hold, the reading is not
                        // extended, and its pinyin or tones differ from the word's own (the
                        // Original values for extended words). Example: a word read bian4 whose DB
                        // also has pian2 gets a row for bian4, and pian2 is appended here.
                        alternateReadings = true;
                        alternateReadingsString += TorlaDex.Model.Pinyin.GetPrettyPinyin(fDict, false) + ", ";
                    }

                    if (alternateReadingsString != "")
                    {
                        // The text is attached to the last row whose traditional or simplified
                        // key, per Settings.Traditional, equals the word's OriginalKey. If no such
                        // row exists, the collected readings are dropped.
                        var el = Entries.LastOrDefault(n => (Settings.Traditional ? n.KeyTrad : n.KeySimpl) == word.OriginalKey); // if all pron entries would be added, everything would be at this place, but only those wich should not be hidden
                        if (el != null)
                        {
                            // A trailing " ▼" span is removed and then re-added at the end of the
                            // new span, unless some span contains "▲". This keeps the marker last.
                            if (el.DefinitionFormatted.Spans.Last().Text == " ▼") el.DefinitionFormatted.Spans.Remove(el.DefinitionFormatted.Spans.Last());
                            var span = new Span
                            {
                                Text = "\r\nAlternate readings: " + alternateReadingsString.Trim(" ,".ToCharArray()),
                                FontAttributes = FontAttributes.Italic
                            };
                            if (!el.DefinitionFormatted.Spans.Any(n => n.Text.Contains("▲"))) span.Text += " ▼";

                            span.FontSize -= 3;
                            el.DefinitionFormatted.Spans.Add(span);
                        }
                    }


                    existingEntries.Add(showExtendedEntries ? word.Key : word.OriginalKey);
                }
                catch (Exception ex) { Logger.LogException(ex, Logger.LogType.Error, "Init"); }
            }

            // Sorting builds a new collection and replaces Entries again; any other SortOrder
            // keeps insertion order. Frequency sorts descending, with "?" counted as 0, so those
            // rows go last. HSK sorts ascending by 1000·level − frequency, with "/" treated as
            // level 7. Example: HSK 1, frequency 50 gives 950; HSK 2, frequency 300 gives 1700, so
            // HSK 1 comes first, and within a level higher frequency comes first.
            var order = Settings.VocabOptions.SortOrder;

            if (order == SortOrder.Frequency) Entries = new ObservableCollection<FormattedDictEntry>(Entries.OrderByDescending(n => n.Freq == "?" ? 0 : int.Parse(n.Freq, Globals.CultureEN)));
            else if (order == SortOrder.HSK) Entries = new ObservableCollection<FormattedDictEntry>(Entries.OrderBy(n => 1000 * (n.Hsk == "/" ? 7 : int.Parse(n.Hsk)) - (n.Freq == "?" ? 0 : int.Parse(n.Freq, Globals.CultureEN))));

            return alternateReadings;
        }
        /// <summary>
        /// The order of checks decides the result, and the first one that applies wins. Non-Hanzi
        /// entries and excluded keys are rejected. A single character depends only on whether the
        /// character is known. Known words are rejected, except grammar points outside a sub-entry
        /// check. Extended entries pass unless their grammar point name is known. Then words pass
        /// for unknown characters, a star, or the frequency and HSK options. Example: with ByFreq
        /// on and MaxFreq 2000, an unknown, unstarred word rated 1200 passes at the ByFreq check.
        /// </summary>
        public static async Task<bool> ShouldAddToList(bool showExtendedEntries, List<string> toExclude, DictEntry word, bool isSubEntryCheck = false)
        {
            if (!word.IsHanziEntry) return false;
            var opt = Settings.VocabOptions;
            var keyToCheck = word.KeyForList; // needed to check for starred/marked/known
            if (toExclude != null) if (toExclude.Contains(showExtendedEntries ? word.Key : word.OriginalKey)) return false; // if already there is no need to add it. This also prevents showing entries twice, because different versions of chinese characters are now in the dict itself (example: 為/为 and 于/於 and 學/学).

            
            if (word.Key.Length == 1) return !Settings.IsCharKnown(word.KeyForList[0]);
            if (await KnownWordsList.DefInst.IsInListAsync(keyToCheck) && (!word.IsGrammarPoint || isSubEntryCheck)) return false; // the grammar points are stored as keys like 'you bei *' with * and spaces

            if (word.IsExtendedEntry && !await KnownWordsList.DefInst.IsInListAsync(word.GrammarPointName)) return true;


            if (opt.IncludeUnknownChars && word.ContainsUnknownChar()) return true;
            if (await StarredWordsList.DefInst.IsInListAsync(keyToCheck)) return true;

            // A FrequencyRating of zero or less means no frequency is known. Such words pass only
            // through IncludeUnknownFreq, because the ByFreq check requires a rating above 0.
            if (opt.IncludeUnknownFreq && word.FrequencyRating <= 0) return true;
            if (opt.ByFreq && word.FrequencyRating <= opt.MaxFreq && word.FrequencyRating > 0) return true;
            if (opt.ByHSK && word.Hsk >= opt.MinHSK) return true;
            // A negative Hsk means the word is not in HSK. It passes only through IncludeNotInHSK,
            // unless MinHSK is itself zero or below.
            if (opt.IncludeNotInHSK && word.Hsk < 0) return true;


            return false;
        }

    }
}
