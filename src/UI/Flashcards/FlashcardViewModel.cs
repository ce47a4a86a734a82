/*
 * Holds the state of one flashcard and builds shared pieces of its view: an HSK and frequency
 * caption, a sample-sentence label and a character-components grid, each added to or returned for
 * a caller's StackLayout. FCItem and Mde must be set before these helpers run, since each of them
 * reads both. Multiple-choice checking works through index lists that grow with every assignment
 * to the correct and selected index properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.Flashcards
{
    public class FlashcardViewModel
    {
        #region consts
        protected const int HEADWORD_FONT_SIZE = 70;
        #endregion

        #region public props
        public enum SidesTypes { FrontBack, FrontCenterBack }

        public Model.MiniDictEntry Mde { get; set; }
        public string Key { get { return FCItem.Key; } }

        public CustomControls.PELMETRAContentPage Parent { get; set; }
        public string Pinyin { get; set; }
        public string Tones { get; set; }
        public FormattedString DefinitionFormatted { get; set; }
        public SidesTypes SidesType { get; set; }

        public string Definition
        {
            get { return DefinitionFormatted.ToString(); }
            // Setting plain text replaces any existing formatting with a single unstyled span, and
            // the getter reads the text back through the formatted string.
            set
            {
                DefinitionFormatted = new FormattedString();
                DefinitionFormatted.Spans.Add(new Span { Text = value });
            }
        }

        public List<string> MultipleChoiceOptions { get; set; }
        public List<int> MCCorrectIndices { get; set; } = new List<int>();

        /// <summary>
        /// Each assignment also appends to MCCorrectIndices, so several correct options can be
        /// registered by assigning repeatedly; nothing here ever clears that list.
        /// </summary>
        public int MCCorrectIndex
        {
            get { return _mcCorrectIndex; }
            set
            { 
                _mcCorrectIndex = value;
                MCCorrectIndices.Add(value);
            }
        }

        public List<int> SelectedAnswerIndices { get; internal set; } = new List<int>();

        /// <summary>
        /// Like MCCorrectIndex, each assignment is appended, so every pick made on the card is kept
        /// in SelectedAnswerIndices.
        /// </summary>
        public int SelectedAnswerIndex
        {
            get { return _selectedAnswerIndex; }
            internal set
            {
                _selectedAnswerIndex = value;
                SelectedAnswerIndices.Add(value);
            }
        }

        public bool MCGridMode { get; internal set; } = false;

        public FCItem FCItem { get; internal set; }

        /// <summary>
        /// True only if every selected index is among the correct ones: with correct {2}, picks {2}
        /// pass and picks {2, 0} fail. With no pick recorded, All over an empty list yields true.
        /// </summary>
        public bool CorrectAnswer
        {
            get { return SelectedAnswerIndices.All(n => MCCorrectIndices.Contains(n)); }
        }
        #endregion

        #region methods
        /// <summary>
        /// Returns no view at this level; because the method is virtual, a derived model builds the
        /// content for each side.
        /// </summary>
        public async virtual Task<View> GetContent(FCPage.Sides side)
        {
            return await Task.FromResult<View>(null);
        }

        public async virtual Task InitMultipleChoiceOptions(FCPage.Sides side)
        {
            await Task.FromResult(0);
        }

        /// <summary>
        /// Reads Hsk from the first entry the lookup returns. For example, Hsk 3 with rating 7
        /// gives "HSK Level 3 - Frequency:  7/100", where PadLeft keeps one-digit ratings aligned.
        /// Any exception, including an empty result list, is logged and yields an empty string.
        /// </summary>
        protected async Task<string> GetHskAndFreqString()
        {
            try
            {
                var hsk = (await Mde.GetEntriesFromDB(true, false))[0].Hsk;
                var hskStr = hsk > 0 ? "HSK Level " + hsk : "Not in HSK";
                var freqStr = Mde.FrequencyRating > 0 ? "Frequency: " + Mde.FrequencyRating.ToString().PadLeft(2, ' ') + "/100" : "Frequency unknown";
                return hskStr + " - " + freqStr;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetHskAndFreqString");
                return "";
            }
        }

        protected async Task OpenSamplesInReader(List<string> samples)
        {
            await Task.FromResult<object>(null);
        }

        protected void AddCtnCorrect(StackLayout slContent)
        {
            var lbl = new CustomControls.PELMETRALabel { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
            lbl.SetText("Correct Count = {FCItem.CorrectAnswersCount}", FCItem.CorrectAnswersCount.ToString());
            slContent.AddChild(lbl);
        }

        /// <summary>
        /// Builds one label from the dictionary's sample sentences for Mde.Key and puts the card's
        /// own sentence first when it qualifies. The label is added only if at least one sample
        /// exists.
        /// </summary>
        protected void AddSamples(StackLayout slContent)
        {
            var lbl = new CustomControls.PELMETRALabel { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
            var samples = Model.HSK.DefInst.GetSampleSentences(Mde.Key, false);
            lbl.FormattedText = new FormattedString();
            // The card's sentence is used only when it contains the key and either simplified mode
            // is on or the sentence is traditional text.
            if (!string.IsNullOrEmpty(FCItem.SampleSent) && FCItem.SampleSent.Contains(Mde.Key))
            {
                string hanzi = null;
                if (Settings.Simplified)
                    hanzi = Model.TradSimplConversion.ToSimpl(FCItem.SampleSent);
                else if (Model.Hanzi.IsTextTrad(FCItem.SampleSent))
                    hanzi = FCItem.SampleSent;
                if (hanzi != null)
                {
                    var line = new Model.DSTextLine(hanzi, false);
                    samples.Insert(0, line);
                    // Drops the first later copy of the same sentence so it is not shown twice;
                    // the loop stops after one removal.
                    for (int i = 1; i < samples.Count; i++)
                        if (samples[i].CharSent == samples[0].CharSent)
                        {
                            samples.RemoveAt(i);
                            break;
                        }
                }
            }
            if (samples.Count > 0)
            {
                // The heading is shown only on new items.
                if (FCItem.IsNewItem)
                    lbl.FormattedText.Spans.Add(new Span { Text = "\r\nSample sentences:\r\n" });
                bool first = true;
                foreach (var sample in samples)
                {
                    lbl.FormattedText.Spans.Add(new Span { Text = (first ? "" : "\n\n") + sample.CharSent.RemoveNewLine(), FontSize = Settings.HanziFontSize });
                    // When no pinyin is stored, it is derived by segmenting the sentence and
                    // getting pinyin for each segment.
                    var pinyin = sample.Pinyin == null ? Model.Pinyin.GetSentencePrettyPinyin(Model.Pinyin.GetSentencePinyin(new Model.Segmenter(false).Segment(sample.CharSent), true), true, true) : Model.Pinyin.GetSentencePrettyPinyin(sample.Pinyin, true, true);
                    lbl.FormattedText.Spans.Add(new Span { Text = "\n" + pinyin.RemoveNewLine(), FontSize = Settings.PinyinFontSize });
                    if (sample.HasTrans)
                        lbl.FormattedText.Spans.Add(new Span { Text = "\n" + sample.Translation.RemoveNewLine(), FontSize = 15 });
                    first = false;
                }
                slContent.AddChild(lbl);
            }
        }

        /// <summary>
        /// An empty key is replaced by a fixed default character. AddCharAnalysis fills the grid
        /// through the ref argument and reports success. On success, new items get a heading above
        /// the grid; on failure an empty Grid is returned.
        /// </summary>
        protected View GetComponentsGrid(string key = "")
        {
            if (key == "")
                key = "鼥";
            var composGrid = new Grid { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0) };
            var ok = TextPageAndHelpers.DictView.AddCharAnalysis(key, ref composGrid, true, true, false);
            var sl = new StackLayout();
            if (ok && FCItem.IsNewItem)
            {
                sl.AddChild(new CustomControls.PELMETRALabel("Character components:") { CentralHorizontalAlignment = true, VerticalOptions = LayoutOptions.Start });
                sl.AddChild(composGrid);
                return sl;
            }
            else if (ok)
                return composGrid;
            else
                return new Grid();
        }
        #endregion

        #region private
        int _mcCorrectIndex;
        int _selectedAnswerIndex;
        string _key;
        #endregion
    }
}
