/*
 * Holds the currently opened text as shared static state: its sentences, per-sentence annotations,
 * translations, notes, page layouts for both orientations and the reading position. AnnotateText
 * loads the text from a SavedText or from Text, resets everything, and splits it into sentences
 * with SentenceSplitter for plain text or with DSText for structured text. It then either builds
 * pages through GetPages or annotates sentences eagerly. GetAnnSentence annotates any sentence
 * still missing on first access. The position is kept as both a page index and a sentence index,
 * and each setter recomputes the other. Assigning Text or SavedText calls Reset, so both must be
 * assigned before sentences are filled in.
 */
using TorlaDex.Model;
using TorlaDex.UI.TextPageAndHelpers;
using TorlaDex.UI.VocabListAndHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorlaDex
{
    /// <summary>
    /// This class annotates texts ( break into pages) and is responsible for creating new texts from sentences.
    /// No UI, and not persistent
    /// </summary>
    public static class Annotation
    {
        // Some static properties
        public static string[] Sentences { get; set; } = new string[0];
        /// <summary>
        /// Backing field for SentencesOrig, filled with a second split of the text when the
        /// simplified setting is on. Because it is a public field, code can also write it directly.
        /// </summary>
        public static string[] _sentencesOrig;

        /// <summary>
        /// Called at the end of GetPages with the current SavedText.ID. A returned task is awaited
        /// before the toolbar callback runs.
        /// </summary>
        public static Func<Guid, Task> OnAnnotationFinishedTextPage;
        /// <summary>
        /// Invoked without a null check, so it must be assigned whenever GetPages runs with
        /// callEventWhenFinished true.
        /// </summary>
        public static Action OnAnnotationFinishedToolbar;

        private static string _text;
        /// <summary>
        /// The setter runs Reset first, so assigning Text discards sentences, annotations, pages
        /// and position even when the value is unchanged.
        /// </summary>
        public static string Text
        {
            get { return _text; }
            set
            {
                Reset();
                _text = value;
            }
        }
        /// <summary>
        /// Under the simplified setting this returns the separately stored array; otherwise it is
        /// the same array as Sentences. SetCurrPositionViaCharIndex measures positions against
        /// these lines.
        /// </summary>
        public static string[] SentencesOrig
        {
            get
            {
                // only if simplified is chosen and the text is traditional should this be different from sentences
                if (Settings.Simplified)
                    return _sentencesOrig;
                return Sentences;
            }
            set { _sentencesOrig = value; }
        }
        /// <summary>
        /// For structured texts this returns the whole raw line held by DsText, extra fields
        /// included, rather than only the character line.
        /// </summary>
        public static string GetSentenceFullLine(int i)
        {
            if (DsText != null)
                return DsText.FullLines[i];
            return Sentences[i];
        }
        public static DSTextLine GetDSTextLine(int i)
        {
            return new DSTextLine(GetSentenceFullLine(i), false);
        }
        /// <summary>
        /// Only newline and carriage-return characters are trimmed from the ends; spaces stay.
        /// </summary>
        public static string GetSentenceNoNewLine(int i)
        {
            return Sentences[i].Trim('\n', '\r');
        }
        /// <summary>
        /// Holds one entry per sentence and is sized in AnnotateText. An entry stays null until
        /// AnnotateSentence fills it.
        /// </summary>
        public static List<MiniDictEntry>[] AnnSentences { get; set; }
        public static bool AnnotationFinished { get; private set; }

        public static string LastAnnotatedText { get; set; }
        public static string[] SentenceTranslationsEn { get; set; }
        public static string[] SentenceTranslationsLan2 { get; set; }

        public static string[] SentenceNotes { get; set; }
        public static string[] SentenceNotesTrad { get; set; }
        public static DSTextTrans DsTextTrans { get; set; }
        public static DSText DsText { get; set; }
        private static SavedText _savedText;
        /// <summary>
        /// The setter resets all text state before storing the new saved text, so a new text starts
        /// unannotated with no pages.
        /// </summary>
        public static SavedText SavedText
        {
            get { return _savedText; }
            set
            {
                Reset();
                _savedText = value;
                AnnotationFinished = false;
            }
        }

        /// <summary>
        /// Indexes Pages directly, so it is only valid while CurrPageIdx is below Pages.Count. It
        /// is not valid in the past-end state that marks finished reading.
        /// </summary>
        public static PageFromTo CurrPage => Pages[CurrPageIdx];


        public static List<PageFromTo> PagesPortrait { get; set; } = new List<PageFromTo>();
        public static List<PageFromTo> PagesLandscape { get; set; } = new List<PageFromTo>();
        /// <summary>
        /// The list is chosen by orientation. The setter replaces only the current orientation's
        /// list, so the other orientation keeps its old pages.
        /// </summary>
        public static List<PageFromTo> Pages
        {
            get
            {
                if (!Globals.InPortraitMode) return PagesLandscape;
                else return PagesPortrait;
            }

            set
            {
                if (Globals.InPortraitMode) PagesPortrait = value;
                else PagesLandscape = value;
            }
        }
        /// <summary>
        /// AnnotateText sets the current orientation's count to -1 until pages are built. Reset
        /// sets both counts to 0.
        /// </summary>
        public static int NumberOfPagesPortrait { get; set; } = -1;
        public static int NumberOfPagesLandscape { get; set; } = -1;
        public static int NumberOfSentences => Sentences.Length;

        public static int NumberOfPages
        {
            get
            {
                if (!Globals.InPortraitMode) return NumberOfPagesLandscape;
                else return NumberOfPagesPortrait;
            }
            set
            {
                if (Globals.InPortraitMode) NumberOfPagesPortrait = value;
                else NumberOfPagesLandscape = value;
            }
        }

        /// <summary>
        /// Writing this public field directly bypasses the sync with the sentence index that the
        /// property setter performs.
        /// </summary>
        public static int _currPageIdx = 0;
        /// <summary>
        /// A page index within Pages moves the sentence to that page's first sentence. An index at
        /// or past the end moves it to the last page's ToSentenceIndex. Example: with pages 0-4 and
        /// 5-9, setting 1 gives sentence 5, and setting 2 gives sentence 9. An unchanged value does
        /// nothing.
        /// </summary>
        public static int CurrPageIdx 
        { 
            get { return _currPageIdx; }            
            set
            {
                if (value != _currPageIdx)
                {
                    _currPageIdx = value;
                    if (_currPageIdx < Pages.Count) // this can be the last, which is the last sentence
                        _currSentenceIdx = Pages[value].FromSentenceIndex;
                    else
                        _currSentenceIdx = Pages[Pages.Count - 1].ToSentenceIndex;
                }
            }
        }

        public static int _currSentenceIdx = 0;        
        /// <summary>
        /// A sentence within range selects the first page whose ToSentenceIndex reaches it. An
        /// index at or beyond Sentences.Length sets the page to Pages.Count, which is the past-end
        /// state used when reading is finished.
        /// </summary>
        public static int CurrSentenceIdx 
        { 
            get { return _currSentenceIdx; }
            set
            {
                if (value != _currSentenceIdx)
                {
                    _currSentenceIdx = value;
                    if (_currSentenceIdx < Sentences.Length) // this can be the last, which is the last sentence
                        _currPageIdx = GetFirstPageContainingSentence(_currSentenceIdx);
                    else
                        _currPageIdx = Pages.Count;
                }
            }
        }
        /// <summary>
        /// This is also true in the past-end state and when there are no sentences, because 0 &gt;=
        /// -1.
        /// </summary>
        public static bool CurrSentenceIsLast
        {
            get { return CurrSentenceIdx >= Sentences.Length - 1; }
        }

        /// <summary>
        /// SetCurrPositionViaCharIndex and Reset write this field, but the CurrCharIndex getter
        /// computes its value from the sentence index instead.
        /// </summary>
        private static int _currCharIndex = -1;
        public static int CurrCharIndex
        {
            get 
            {
                // Sums the lengths of all sentences before the current one and adds one. Example:
                // with lengths 10, 8 and 6 and current sentence 2, the result is 10 + 8 + 1 = 19.
                return Sentences.Where((n, i) => i < CurrSentenceIdx).Sum(n => n.Length) + 1;
            }
        }
        /// <summary>
        /// With finishedReading the sentence index moves to the past-end value. Otherwise it walks
        /// SentencesOrig, adding up lengths, and picks the first sentence whose end reaches the
        /// index. Example: with lengths 10 and 8, index 10 selects sentence 0 and index 11 selects
        /// sentence 1. An index past the total changes nothing.
        /// </summary>
        public static void SetCurrPositionViaCharIndex(int value, bool finishedReading)
        {
            _currCharIndex = value;

            if (finishedReading)
            {
                CurrSentenceIdx = SentencesOrig.Length;
                return;
            }

            int charCt = 0;
            for (int i = 0; i < SentencesOrig.Length; i++)
            {
                if (charCt + SentencesOrig[i].Length >= _currCharIndex)
                {
                    CurrSentenceIdx = i;
                    break;
                }
                charCt += SentencesOrig[i].Length;
            }
        }

        /// <summary>
        /// Raised when the first pages are finished calculating.
        /// </summary>
        public static event EventHandler FirstPageFinishedEvent;

        /// <summary>
        /// Returns true for any sentence index beyond AnnSentences, or for the final word of the
        /// final sentence. GetAnnSentence may annotate that sentence as a side effect.
        /// </summary>
        public static bool IsLastWord(int sentIdx, int wordIdx)
        {
            if (AnnSentences.Length <= sentIdx) return true;
            if (AnnSentences.Length - 1 == sentIdx && GetAnnSentence(sentIdx).Count - 1 == wordIdx)
                return true;
            return false;
        }
        /// <summary>
        /// Any position at or before sentence 0, word 0 counts as first, negative indexes included.
        /// </summary>
        public static bool IsFirstWord(int sentIdx, int wordIdx)
        {
            if (sentIdx <= 0 && wordIdx <= 0)
                return true;
            else return false;
        }

        /// <summary>
        /// Steps one word forward, rolling over to word 0 of the next sentence, and recurses past
        /// entries that are not Hanzi. It throws "No more words" when the skipping reaches the last
        /// word. The starting position must not be the last word, because the roll-over reads the
        /// sentence after it.
        /// </summary>
        public static Tuple<int, int> GetNextSentenceAndWordIndex(int sentIdx, int wordIdx)
        {
            if (GetAnnSentence(sentIdx).Count > wordIdx + 1)
                wordIdx++;
            else
            {
                sentIdx++;
                wordIdx = 0;
            }

            if (GetAnnSentence(sentIdx)[wordIdx].IsHanziEntry)
                return new Tuple<int, int>(sentIdx, wordIdx);
            else
            {
                if (!IsLastWord(sentIdx, wordIdx))
                    return GetNextSentenceAndWordIndex(sentIdx, wordIdx);
                else throw new Exception("No more words");
            }
        }
        /// <summary>
        /// Mirror of the forward step: it rolls back to the previous sentence's last word and
        /// recurses past entries that are not Hanzi. It throws when the skipping reaches the first
        /// position, so the start must not already be the first word.
        /// </summary>
        public static Tuple<int, int> GetPreviousSentenceAndWordIndex(int sentIdx, int wordIdx)
        {
            if (wordIdx > 0)
                wordIdx--;
            else
            {
                sentIdx--;
                wordIdx = GetAnnSentence(sentIdx).Count - 1;
            }

            if (GetAnnSentence(sentIdx)[wordIdx].IsHanziEntry)
                return new Tuple<int, int>(sentIdx, wordIdx);
            else
            {
                if (!IsFirstWord(sentIdx, wordIdx))
                    return GetPreviousSentenceAndWordIndex(sentIdx, wordIdx);
                else throw new Exception("No more words");
            }
        }
        public static async Task<bool> ShowLongTextWarningIfNecessary(Page p)
        {
            return true;
        }

        /// <summary>
        /// Returns the first page whose ToSentenceIndex is at or beyond the sentence. If no page
        /// qualifies it falls back to the last page index, which is -1 when there are no pages.
        /// </summary>
        public static int GetFirstPageContainingSentence(int sentenceIdx)
        {
            for (int i = 0; i < Pages.Count; i++)
            {
                if (Pages[i].ToSentenceIndex >= sentenceIdx)
                    return i;
            }
            return Pages.Count - 1;
        }

        /// <summary>
        /// Example: PageHeight 800 and LineHeight 30 give floor(600 / 30) = 20 lines. PageWidth 400
        /// and HanziWidth 20 give floor(400 / 26) = 15 characters per line, so the result is 300.
        /// </summary>
        public static int GetMaxCharsPerSentencePage()
        {
            int lines = (int)Math.Floor((Settings.PageHeight * 0.75) / Settings.LineHeight);
            int charsPerLine = (int)Math.Floor(Settings.PageWidth / (Hanzi.HanziWidth * 1.3));

            // This bug has resulted in numChars of 2... quite rare
            if (charsPerLine <= 5) charsPerLine = 20;
            // After the fallback above, a narrow page of 5 or fewer characters per line counts as
            // 20 per line, so 20 lines give 400.
            int numChars = lines * charsPerLine;
            return numChars;
        }

        /// <summary>
        /// Works on its own segmentation or its own DSText and reads st only for its type, so the
        /// shared annotation state is left untouched.
        /// </summary>
        public static double GetTextDifficulty(SavedText st, string text)
        {
            List<MiniDictEntry> annWords;
            if (st.TType == DSTextType.PlainText)
            {
                var seg = new Segmenter(false);
                annWords = seg.Segment(text);
            }
            else
            {
                annWords = new List<MiniDictEntry>();

                DSText ds = new DSText(text);
                for (int i = 0; i < ds.CharLines.Count; i++)
                {
                    annWords.AddRange(ds.AnnotateSentence(i));
                }
            }

            var ti = new Model.Annotator.TextInfo(annWords);
            return ti.Difficulty;
        }

        /// <summary>
        /// Set only inside the annotating branch of AnnotateText and cleared on both the success
        /// path and the exception path.
        /// </summary>
        public static bool IsAnnotating { get; private set; }
        public static bool StopAnnotating { get; internal set; }

        /// <summary>
        /// The text comes from st's stored text or, when st is null, from the current Text. Returns
        /// true only after a full re-annotation. It returns false when the text is unchanged and
        /// not forced, has no Hanzi, or throws; the exception is logged.
        /// </summary>
        public static async Task<bool> AnnotateText(bool forceReAnnotation, bool loadPages, SavedText st, bool dontAnnotateSents = false)
        {
            string text = st != null ? await st.GetText() : Text;

            bool containsHanzi = Hanzi.ContainsHanzi(text);
            // When forcing a re-annotation and the saved text holds no Hanzi, the current Text is
            // annotated instead.
            if (forceReAnnotation && !containsHanzi)
            {
                text = Text;
                containsHanzi = Hanzi.ContainsHanzi(Text);
            }

            try
            {
                if ((string.IsNullOrEmpty(LastAnnotatedText) 
                    || LastAnnotatedText != text || forceReAnnotation)
                    && containsHanzi)
                {
                    IsAnnotating = true;

                    // Without a saved text, the text is stored in the reusable previous-text item,
                    // with its position and difficulty cleared, so later code always has a
                    // SavedText.
                    if (st == null)
                    {
                        st = await SavedText.GetItemNamedPreviousText(false);
                        st.CurrPosCharIdx = 0;
                        st.Difficulty = 0;
                        await st.Save(text);
                    }

                    // Both this assignment and the Text assignment below call Reset. All derived
                    // arrays are filled only after them, because a later Reset would clear those
                    // arrays again.
                    SavedText = st;

                    LogAnnotation(text, st.Title);

                    Text = text;
                    SentenceNotes = null;
                    SentenceNotesTrad = null;

                    if (st.TType == DSTextType.PlainText)
                    {
                        // NoSplit passes -1 as the size limit; otherwise the limit is the page
                        // capacity. A traditional text read under the simplified setting is split
                        // a second time with the extra flag, and that split is kept as
                        // SentencesOrig.
                        var charsPerPage = st.NoSplit ? -1 : GetMaxCharsPerSentencePage();
                        Sentences =
                        SentenceSplitter.SplitSentences(Text, charsPerPage);

                        if (Settings.Simplified && Hanzi.IsTextTrad(Text))
                            SentencesOrig =
                            SentenceSplitter.SplitSentences(Text, charsPerPage, true);
                        else
                            SentencesOrig = Sentences;

                        SentenceTranslationsEn = new string[Sentences.Length];
                    }
                    else
                    {
                        // if it is a new text (incl. new lines) only then convert
                        DsText = new DSText(Text);
                        // For structured text the original-script line falls back to the character
                        // line wherever the traditional line is empty. Translations and both kinds
                        // of notes come from the parsed file.
                        Sentences = DsText.GetCharLines();
                        SentencesOrig = DsText.TradLines.Select((n, i) => string.IsNullOrEmpty(n) ? Sentences[i] : n).ToArray();
                        SentenceTranslationsEn = DsText.TranslationLines.ToArray();
                        SentenceNotes = DsText.NotesLines.ToArray();
                        SentenceNotesTrad = DsText.NotesLinesTrad.ToArray();
                    }
                    // These start empty and are filled by ReadGoogleTranslationFile.
                    SentenceTranslationsLan2 = new string[Sentences.Length];

                    // All entries start null so that GetAnnSentence annotates each sentence on
                    // demand.
                    AnnSentences = new List<MiniDictEntry>[Sentences.Length];
                    LastAnnotatedText = text;
                    AnnotationFinished = false;
                    // Reset has already set the page index to 0, so the setter's change check
                    // skips it and the sentence index stays 0.
                    CurrPageIdx = 0;
                    NumberOfPages = -1;

                    // when we change a text - stop playing the prev audio.
                    Audio.StopPlaying();

                    Pages = new List<PageFromTo>();

                    // There are three paths: build pages, which also records the opening and fires
                    // the finished callbacks; annotate every sentence now; or, with
                    // dontAnnotateSents, defer annotation.
                    if (loadPages)
                    {
                        await st.UpdateLastOpened();
                        await GetPages();
                    }
                    else if (!dontAnnotateSents)
                    {
                        for (int i = 0; i < Sentences.Length; i++)
                            AnnotateSentence(i);
                    }

                    // GetAnnWords calls GetAnnSentence for every sentence, so computing the
                    // difficulty annotates the whole text even on the deferred path. This happens
                    // only when no difficulty is stored.
                    if (SavedText.Difficulty == 0)
                    {
                        SavedText.Difficulty = new Model.Annotator.TextInfo(GetAnnWords(false)).Difficulty;
                    }
                    if (loadPages)
                        await SavedText.SaveEdit(null, null);

                    Settings.AnnotationCount++;
                    IsAnnotating = false;
                    return true;                    
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "AnnotateText");
            }
            IsAnnotating = false;
            return false;
        }

        /// <summary>
        /// Skips reloading when a translation set of matching size is already loaded. The file is
        /// looked up by the text's title.
        /// </summary>
        public static bool ReadGoogleTranslationFile()
        {
            if (DsTextTrans != null && DsTextTrans.Translations.Count == Sentences.Length)
                return true;

            DsTextTrans = new DSTextTrans();
            DsTextTrans.ReadTransFileIfAvailable(SavedText.Title);

            // Copies at most as many entries as both arrays hold. Under the traditional setting it
            // appends the traditional note; otherwise, under the simplified setting, it appends
            // the simplified note, each on a new line.
            for (int i = 0; i < DsTextTrans.Translations.Count && i < SentenceTranslationsLan2.Length; i++)
            {
                SentenceTranslationsLan2[i] = DsTextTrans.Translations[i].Sent;

                if (Settings.Traditional && DsTextTrans.Translations[i].NoteTrad != null)
                {
                    SentenceTranslationsLan2[i] += ("\n" + DsTextTrans.Translations[i].NoteTrad);
                }
                else if (Settings.Simplified)
                {
                    if (DsTextTrans.Translations[i].NoteSimpl != null)
                        SentenceTranslationsLan2[i] += ("\n" + DsTextTrans.Translations[i].NoteSimpl);
                }
            }

            // True only when the file supplied exactly one translation per sentence.
            return DsTextTrans.Translations.Count == Sentences.Length;
        }

        /// <summary>
        /// For each full line, looks for tmp.txt lines prefixed with the line index and "§". When
        /// that entry's converted note differs from the current note, it is appended as an
        /// "|nttrad§" field.
        /// </summary>
        private static void NotesConversion()
        {
            StringBuilder sb = new StringBuilder();
            var lines = AssetFile.ReadLines("tmp.txt");
            for (int i = 0; i < DsText.FullLines.Count; i++)
            {
                var l = DsText.FullLines[i];

                for (int j = 0; j < lines.Length; j++)
                {
                    if (lines[j].StartsWith(i + "§"))
                    {
                        string conv = lines[j].Split('§')[1];

                        if (conv != SentenceNotes[i])
                        {
                            l += ("|nttrad§" + conv);
                        }
                    }
                }

                sb.AppendLine(l);
            }
        }

        private static async Task ExportText()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 100; i++)
            {
                sb.AppendLine(Sentences[i].RemoveNewLine() + "\t" + (await GetTranslation(i)));
            }
        }

        /// <summary>
        /// Fetches the English translation only when it is empty or holds the error marker. The
        /// "Loading..." placeholder is set before the await, so a second call during loading finds
        /// a non-empty value and returns the placeholder instead of starting another request.
        /// </summary>
        public static async Task<string> GetTranslation(int sentIdx)
        {
            if (string.IsNullOrEmpty(SentenceTranslationsEn[sentIdx]) || SentenceTranslationsEn[sentIdx] == Model.Translation.TRANSLATION_ERROR)
            {
                SentenceTranslationsEn[sentIdx] = "Loading...";
                SentenceTranslationsEn[sentIdx] = await Translation.Translate(Sentences[sentIdx], "en");                
            }
            return SentenceTranslationsEn[sentIdx];
        }

        /// <summary>
        /// Leaves LastAnnotatedText, Text, translations and notes untouched. The new empty
        /// DsTextTrans has no entries, so ReadGoogleTranslationFile will reload once sentences
        /// exist.
        /// </summary>
        private static void Reset()
        {
            Sentences = new string[0];
            AnnotationFinished = false;
            AnnSentences = null;
            DsText = null;
            PagesPortrait = new List<PageFromTo>();
            PagesLandscape = new List<PageFromTo>();
            NumberOfPagesPortrait = 0;
            NumberOfPagesLandscape = 0;
            _currPageIdx = 0;
            _currSentenceIdx = 0;
            _currCharIndex = 0;
            DsTextTrans = new DSTextTrans();
        }
        /// <summary>
        /// This is the lazy entry point; callers should use it rather than indexing AnnSentences,
        /// whose entries may still be null.
        /// </summary>
        public static List<MiniDictEntry> GetAnnSentence(int index)
        {
            if (AnnSentences[index] == null)
                AnnotateSentence(index);
            return AnnSentences[index];
        }
        
        /// <summary>
        /// "LastText" is the title used for unnamed text, which is shown as an empty title.
        /// </summary>
        public static string TextTitle
        {
            get
            {
                if (SavedText == null || SavedText.Title == "LastText") 
                    return "";
                return SavedText.Title; 
            }
        }


        /// <summary>
        /// A sentence the license does not cover is replaced by a single entry that is not Hanzi,
        /// so word navigation and vocabulary skip it. Structured texts use DsText's annotation;
        /// plain ones are segmented with a new Segmenter on each call.
        /// </summary>
        public static void AnnotateSentence(int i)
        {
            if (!Licensing.CanReadSentence(SavedText, i))
            {
                AnnSentences[i] = new List<MiniDictEntry>{
                    MiniDictEntry.CreateNonHanziEntry("Premium Content")
                };
                return;
            }

            if (SavedText.TType == DSTextType.DSText)
                AnnSentences[i] = DsText.AnnotateSentence(i);
            else
            {
                Segmenter seg = new Segmenter(false);
                AnnSentences[i] = seg.Segment(Sentences[i]);
            }
        }


        /// <summary>
        /// Any failure while building or sending the log message is swallowed, so logging cannot
        /// abort annotation.
        /// </summary>
        private static void LogAnnotation(string text, string title)
        {
            try
            {
                string audioLogMsg = "Text annotated - " + Licensing.HasPremiumBundle.ToString() 
                    + "- length " + text.Length;              
                if (!string.IsNullOrEmpty(title))
                    audioLogMsg += ("title " + title);

                audioLogMsg += string.Format("\nAnnCnt {0}", Settings.AnnotationCount);
                audioLogMsg += string.Format("\nKnownCharsCount {0}", Settings.KnownChars.Length);
                audioLogMsg += ("\nMode: " + Settings.PageMode);

                Logger.LogMessage(audioLogMsg);
            }
            catch (Exception)
            { }
        }


        /// <summary>
        /// The new text keeps the current type and holds one line per selected index. Structured
        /// texts copy the full line with its newline removed, so its extra fields survive. The
        /// current annotation state is not changed.
        /// </summary>
        public static async Task<SavedText> CreateNewText(List<int> sentIndexes, string nameSuffix)
        {
            string newTitle = SavedText.Title;

            // Bugfix - if it just said lasttext, using "lasttext" creates an empty file - need to override somehow
            if (newTitle == "LastText")
                newTitle = "Clipboard Text";

            newTitle += (" " + nameSuffix);
            SavedText st = new SavedText(newTitle, 0, SavedText.TType, true);

            StringBuilder sb = new StringBuilder();

            foreach (var i in sentIndexes)
            {
                if (DsText != null)
                    sb.AppendLine(DsText.FullLines[i].RemoveNewLine());
                else
                    sb.AppendLine(Sentences[i]);
            }

            await st.Save(sb.ToString());


            return st;
        }

        /// <summary>
        /// Reports progress every tenth sentence. When requested, starred sentences are taken
        /// without checking their vocabulary. Every other sentence is annotated if needed and
        /// selected when its vocabulary list, with unknown characters forced on, is not empty.
        /// </summary>
        public static async Task<List<int>> GetSentsWithUnknownCharOrWord(bool includeAllStarredSents, Action<string, int, int> showProgress)
        {
            List<int> selIndexes = new List<int>();
            for (int i = 0; i < Sentences.Length; i++)
            {
                if (i > 0 && i % 10 == 0 && showProgress != null)
                    showProgress($"Loading...", i, Sentences.Length);


                if (includeAllStarredSents && StarredSentsList.DefInst.IsInListSync(Sentences[i]))
                {
                    selIndexes.Add(i);
                    continue;
                }


                // The setting is forced on only for this check and restored in finally, so an
                // exception cannot leave it changed.
                bool tmp = Settings.VocabOptions.IncludeUnknownChars;
                Settings.VocabOptions.IncludeUnknownChars = true;
                try
                {
                    if ((await VocabPageViewModel.GetVocabList(GetAnnSentence(i), true)).Count > 0)
                    {
                        selIndexes.Add(i);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    Settings.VocabOptions.IncludeUnknownChars = tmp;
                }
            }
            return selIndexes;
        }


        /// <summary>
        /// Matching is against the sentence text, so identical sentences elsewhere in the text also
        /// count as starred.
        /// </summary>
        public static List<int> GetStarredSents()
        {
            List<int> sel = new List<int>();
            for (int i = 0; i < Sentences.Length; i++)
            {
                if (StarredSentsList.DefInst.IsInListSync(Sentences[i]))
                {
                    sel.Add(i);
                }
            }
            return sel;
        }

        /// <summary>
        /// The search is a case-sensitive substring match over the character line, then the
        /// structured pinyin line, then the English translation. The continue statements keep each
        /// index from being added twice.
        /// </summary>
        public static List<int> Search(string searchText)
        {
            List<int> sel = new List<int>();
            for (int i = 0; i < Sentences.Length; i++)
            {
                if (Sentences[i].Contains(searchText))
                {
                    sel.Add(i);
                    continue;
                }
                if (DsText != null && DsText.PinyinLines[i].Contains(searchText))
                {
                    sel.Add(i);
                    continue;
                }
                if (SentenceTranslationsEn[i] != null && SentenceTranslationsEn[i].Contains(searchText))
                {
                    sel.Add(i);
                    continue;
                }
            }
            return sel;
        }

        public static string GetPrettyPinyin(int sentIdx)
        {
            return GetSentPinyin(sentIdx, true, false);
        }
        public static string GetToneMarkedPinyin(int sentIdx, bool spaceBetweenAllSyllables = false)
        {
            return GetSentPinyin(sentIdx, false, spaceBetweenAllSyllables);
        }

        /// <summary>
        /// Structured texts use the stored pinyin line. Otherwise pinyin is built from the
        /// annotation: tone-marked pinyin for Hanzi entries and the raw key for the rest, each
        /// followed by a space.
        /// </summary>
        private static string GetSentPinyin(int sentIdx, bool pretty, bool spaceBetweenAllSyllables = false)
        {
            if (DsText != null && DsText.PinyinLines[sentIdx] != null)
            {
                if (pretty)
                {
                    return DsText.GetPrettyPinyin(sentIdx).RemoveNewLine();
                }
                return DsText.PinyinLines[sentIdx].RemoveNewLine();
            }

            string pinyin = "";
            for (int i = 0; i < GetAnnSentence(sentIdx).Count; i++)
            {
                MiniDictEntry cw = AnnSentences[sentIdx][i];
                if (cw.IsHanziEntry)
                {

                    pinyin += (Pinyin.GetToneMarkedPinyin(cw.AnnotationPinyin, cw.Tones, spaceBetweenAllSyllables) + " ");
                }
                else
                    pinyin += (cw.Key + " ");
            }

            if (pretty)
            {
                return Pinyin.GetSentencePrettyPinyin(pinyin, true, true).RemoveNewLine();
            }
            else
            {
                return pinyin.RemoveNewLine();
            }
        }


        /// <summary>
        /// A negative page height returns at once, without marking annotation finished or firing
        /// callbacks. Pages cached on the saved text are reused. Otherwise pages are built only in
        /// full-page mode, by chaining GetNextPage from the previous page until it returns null; in
        /// other modes Pages stays empty.
        /// </summary>
        public static async Task GetPages(bool callEventWhenFinished = true)
        {
            if (Settings.PageHeight < 0) return;

            var token = PerformanceTools.LogStart(nameof(GetPages));

            if (SavedText.Pages != null)
            {
                Pages = SavedText.Pages;
                FirstPageFinishedEvent?.Invoke(null, new EventArgs());
                NumberOfPages = Pages.Count;
            }
            else
            {
                PageFromTo fs = null;
                Pages = new List<PageFromTo>();
                if (Settings.FullPageMode)
                {
                    while (true)
                    {
                        fs = PageFromTo.GetNextPage(PageModes.FullPage, fs);
                        if (fs == null) break;
                        Pages.Add(fs);
                        // Fires once after the first page, so the display can start before the
                        // remaining pages are built.
                        if (Pages.Count == 1) 
                            FirstPageFinishedEvent?.Invoke(null, new EventArgs());
                    }

                    NumberOfPages = Pages.Count;
                    // The built pages are cached on the saved text and saved, so reopening it
                    // takes the reuse branch above.
                    SavedText.Pages = Pages;

                    await SavedText.Save();
                }
            }

            AnnotationFinished = true;
            if (callEventWhenFinished)
            {
                // The text page's callback is awaited before the toolbar is notified.
                Task textPageTask = OnAnnotationFinishedTextPage?.Invoke(SavedText.ID);
                if (textPageTask != null)
                    await textPageTask;

                OnAnnotationFinishedToolbar.Invoke();                
            }

            PerformanceTools.LogEnd(token);
        }

        /// <summary>
        /// Collects Hanzi entries from all sentences, annotating missing ones along the way. With
        /// uniqueWordsOnly the first occurrence of each OriginalKey is kept. On an exception it
        /// logs and returns the entries gathered so far.
        /// </summary>
        public static List<MiniDictEntry> GetAnnWords(bool uniqueWordsOnly)
        {
            var uniqueAddedWords = new List<string>();
            var ret = new List<MiniDictEntry>();

            try
            {
                for (int i = 0; i < AnnSentences.Length; i++)
                {
                    for (int j = 0; j < GetAnnSentence(i).Count; j++)
                    {
                        if (AnnSentences[i][j].IsHanziEntry)
                        {
                            if (uniqueAddedWords.Contains(AnnSentences[i][j].OriginalKey))
                                continue;
                            ret.Add(AnnSentences[i][j]);


                            if (uniqueWordsOnly)
                                uniqueAddedWords.Add(AnnSentences[i][j].OriginalKey);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "GetAnnWords");
            }

            return ret;
        }

        /// <summary>
        /// Event data that carries the ID of the text whose annotation finished.
        /// </summary>
        public class FinishedEventArgs : EventArgs
        {
            public Guid TextID { get; set; }

            public FinishedEventArgs(Guid textID)
            {
                TextID = textID;
            }
        }
    }
}
