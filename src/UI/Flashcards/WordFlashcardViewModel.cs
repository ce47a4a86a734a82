/*
 * Builds the views and multiple-choice options for a flashcard that tests a whole dictionary word.
 * `GetContent` loads the entry's data, then draws the requested side. The front shows only the
 * definition, the center shows the headword with the definition, and the back shows the
 * tone-colored headword, pinyin, definitions, HSK and frequency text, and samples.
 * `InitMultipleChoiceOptions` fills four options: headwords when the front is shown, pinyin
 * otherwise. It records the right answer slots in `MCCorrectIndex` or `MCCorrectIndices`.
 * Distractors come from random HSK words, preferring words the same length as the tested one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards;
using TorlaDex.UI.Flashcards.Config;
using TorlaDex.UI.TextPageAndHelpers;
using Xamarin.Forms;
using static Xamarin.Forms.Label;

namespace TorlaDex.UI.Flashcards
{
    public class WordFlashcardViewModel : FlashcardViewModel
    {
        /// <summary>
        /// Pinyin and definition text are computed once here from the entry; the option list starts
        /// empty and is filled later by `InitMultipleChoiceOptions`.
        /// </summary>
        public WordFlashcardViewModel(MiniDictEntry mde, FCItem fcItem, PELMETRAContentPage parent)
        {
            Mde = mde;
            Pinyin = Model.Pinyin.GetPrettyPinyin(mde);
            Definition = mde.GetDefTrans();
            FCItem = fcItem;
            Parent = parent;
            MultipleChoiceOptions = new List<string>();
        }

        public override async Task<View> GetContent(FCPage.Sides side)
        {
            StackLayout slContent = new StackLayout() { VerticalOptions = LayoutOptions.Center };

            try
            {
                // Loads the entry's data before any side is drawn; each draw method still awaits
                // the same call for the entries it formats.
                await Mde.GetEntriesFromDB();

                if (side == FCPage.Sides.Back)
                    await DrawBackSide(slContent);
                else if (side == FCPage.Sides.Center)
                    await DrawCenterSide(slContent);
                else
                    await DrawFrontSide(slContent);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller still gets the layout with whatever was
                // added before the failure.
                Logger.LogException(ex, Logger.LogType.Error, "GetContent");
            }

            return slContent;
        }

        private async Task DrawFrontSide(StackLayout slContent)
        {
            try
            {
                PELMETRALabel lblDef = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
                lblDef.FormattedText = DictView.GetFormattedEntry(Mde, await Mde.GetEntriesFromDB(), true);

                slContent.AddChild(new ScrollView { Content = lblDef, VerticalOptions = LayoutOptions.Center });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "DrawFrontSide");
            }
        }

        private async Task DrawCenterSide(StackLayout slContent)
        {
            try
            {
                var lblKey = new PELMETRALabel(Key) { FontSize = HEADWORD_FONT_SIZE, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                slContent.AddChild(lblKey);

                PELMETRALabel lblDef = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
                lblDef.FormattedText = DictView.GetFormattedEntry(Mde, await Mde.GetEntriesFromDB(), true);
                slContent.AddChild(lblDef);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "DrawCenterSide");
            }
        }

        private async Task DrawBackSide(StackLayout slContent)
        {
            try
            {
                var lblKey = new PELMETRALabel() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FormattedText = new FormattedString() };

                // When both scripts are shown, traditional only is set, or the two forms are
                // equal, the headword is drawn once. Otherwise the simplified form is drawn over
                // the traditional form.
                if (Settings.SimplTrad == TradSimpl.Both || Settings.SimplTrad == TradSimpl.TradOnly || FCItem.KeySimpl == FCItem.KeyTrad)
                {
                    for (int i = 0; i < Key.Length; i++)
                    {
                        // Each character gets its own span so `GetHanziColor` can color it by the
                        // tone at that syllable index.
                        lblKey.FormattedText.Spans.Add(new Span { Text = Key.Substring(i, 1), FontSize = HEADWORD_FONT_SIZE, ForegroundColor = GetHanziColor(i) });
                    }
                }
                else
                {
                    for (int i = 0; i < FCItem.KeySimpl.Length; i++)
                    {
                        lblKey.FormattedText.Spans.Add(new Span { Text = FCItem.KeySimpl.Substring(i, 1), FontSize = HEADWORD_FONT_SIZE, ForegroundColor = GetHanziColor(i) });
                    }

                    lblKey.FormattedText.Spans.Add(new Span { Text = "\n" });

                    for (int i = 0; i < FCItem.KeyTrad.Length; i++)
                    {
                        lblKey.FormattedText.Spans.Add(new Span { Text = FCItem.KeyTrad.Substring(i, 1), FontSize = HEADWORD_FONT_SIZE, ForegroundColor = GetHanziColor(i) });
                    }
                }

                // Pinyin is shown only for entries with a single reading. It is added before
                // `lblKey`, so it appears above the headword.
                if (!Mde.IsDuoYin)
                {
                    // Pinyin
                    slContent.AddChild(new PELMETRALabel { Text = Model.Pinyin.GetPrettyPinyin(Mde), HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 30 });
                }

                lblKey.SetTapRecognizer(() => Mde.Speak(Parent));

                PELMETRALabel lblDef = new PELMETRALabel() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
                lblDef.FormattedText = DictView.GetFormattedEntry(Mde, await Mde.GetEntriesFromDB(), false);
                // The HSK level and frequency text is appended after a blank line inside the same
                // definition label.
                lblDef.FormattedText.Spans.Add(new Span { Text = "\r\n\r\n" + await GetHskAndFreqString() + "" });

                slContent.AddChild(lblKey);
                slContent.AddChild(lblDef);

                if (Globals.InDebugMode)
                {
                    AddCtnCorrect(slContent);
                }
                AddSamples(slContent);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "DrawBackSide");
            }
        }

        private Color GetHanziColor(int i)
        {
            // Entries with several pronunciations get plain text color, since one tone per
            // character index would not fit every reading.
            if (!Mde.HasMultiplePronunciations())
                return Model.Hanzi.GetToneColor(Mde, i, false);

            return Settings.TextColor;
        }

        public override async Task InitMultipleChoiceOptions(FCPage.Sides side)
        {
            try
            {
                // The front side shows the definition, so the user picks the headword; the other
                // sides ask for the pronunciation.
                if (side == FCPage.Sides.Front)
                    await SetHanziWordOptions();
                else
                    await SetPinyinOptions();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "InitMultipleChoiceOptions");
            }

            if (MultipleChoiceOptions.Count != 4)
                Logger.LogError("WTF?");
        }

       private async Task SetHanziWordOptions()
        {
            // Chooses which of the four slots, 0 to 3, holds the right headword.
            int correctIdx = new Random(DateTime.Now.Millisecond).Next(4);
            MCCorrectIndex = correctIdx;
            int pinyinIdx = 0;

            // Appends to `MultipleChoiceOptions` without clearing it first.
            for (int i = 0; i < 4; i++)
            {
                if (correctIdx == i)
                {
                    MultipleChoiceOptions.Add(Key);
                    pinyinIdx++;
                }
                else
                {
                    string randPy = "";
                    do
                    {
                        // Retries until the word is new to the list, differs from the key and is
                        // not blank.
                        randPy = await GetRandomHSKWord();
                    }
                    while (MultipleChoiceOptions.Contains(randPy) || randPy == Key || string.IsNullOrWhiteSpace(randPy));

                    MultipleChoiceOptions.Add(randPy);
                }
            }
        }

        private async Task SetPinyinOptions()
        {
            MultipleChoiceOptions.Clear();
            MCCorrectIndices.Clear();

            // Up to three readings can be correct. A word with two readings gets two distinct
            // random slots, e.g. {3, 1}, and the remaining slots get distractors.
            List<string> corrPinyins = await Mde.GetAllToneMarkedPinyins();

            // Each new `Random` is seeded from the current millisecond, so repeated draws can give
            // the same slot; the loop keeps drawing until enough distinct slots exist.
            while (MCCorrectIndices.Count < Math.Min(corrPinyins.Count, 3))
            {
                int correctIdx = new Random(DateTime.Now.Millisecond).Next(4);
                if (!MCCorrectIndices.Contains(correctIdx))
                    MCCorrectIndices.Add(correctIdx);
            }

            int i = 0;
            for (int idx = 0; idx < 4; idx++)
            {
                // Correct readings are placed in slot order. With slots {3, 1}, slot 1 gets the
                // first reading and slot 3 the second.
                if (MCCorrectIndices.Contains(idx) && i < 3)         // Correct option
                {
                    string py = GetLineBrokenPinyin(corrPinyins[i]);
                    py = py.Replace(" ", "");
                    MultipleChoiceOptions.Add(Model.Pinyin.GetPrettyPinyin(py));
                    i++;
                    continue;
                }

                string pinyin;
                // Distractor candidates are HSK words with the same length as the key. If fewer
                // than 10 exist, all HSK words are used.
                List<string> hskWords = HSK.DefInst.HSKWordsInTextAllLevels.Where(n => n.Length == Key.Length).ToList();
                List<string> samePyHSKWords = hskWords.Where(n => n.Length == Mde.Key.Length).Select(n => n).ToList();

                if (samePyHSKWords.Count > 4)
                    hskWords = samePyHSKWords;

                if (hskWords.Count < 10)
                    hskWords = HSK.DefInst.HSKWordsInTextAllLevels;

                int rand = new Random().Next(hskWords.Count - 1);
                pinyin = await GetRandomPinyin(corrPinyins, hskWords);

                // Rejects a candidate if it is already an option, is one of the entry's readings
                // (compared in lower case), or is blank.
                while (MultipleChoiceOptions.Contains(pinyin) ||
                    (await Mde.GetAllPinyins()).Any(py => py.ToLowerInvariant() == pinyin) || string.IsNullOrWhiteSpace(pinyin))
                {
                    pinyin = await GetRandomPinyin(corrPinyins, hskWords);
                }

                pinyin = GetLineBrokenPinyin(pinyin);
                pinyin = pinyin.Replace(" ", "");
                pinyin = Model.Pinyin.GetPrettyPinyin(pinyin);
                MultipleChoiceOptions.Add(pinyin);
            }
        }

        private static string GetLineBrokenPinyin(string py)
        {
            // Splits long pinyin into two lines at the middle syllable: "a b c d" gives index
            // floor(4/2)=2 and returns "ab\r\ncd". Fewer than four syllables come back unchanged,
            // spaces included, and callers remove the spaces afterward.
            string[] pySyllables = py.Split(' ');

            if (pySyllables.Length >= 4)
            {
                py = "";
                for (int i = 0; i < pySyllables.Length; i++)
                {
                    if (i == (int)Math.Floor(pySyllables.Length / 2.0))
                        py += ("\r\n" + pySyllables[i]);
                    else
                        py += pySyllables[i];
                }
            }

            return py;
        }

        private async Task<string> GetRandomPinyin(List<string> corrPinyins, List<string> pinyinOptions)
        {
            int count = 0;

            // Tries up to 500 random words and returns the first tone-marked pinyin that is
            // non-empty and not a correct reading. After 500 misses it returns the literal
            // "Error".
            while (count < 500)
            {
                count++;

                int rand = new Random().Next(pinyinOptions.Count);
                MiniDictEntry optMde = Globals.MiniDict.GetEntry(pinyinOptions[rand]);
                if (optMde != null)
                {
                    string optPinyin = Model.Pinyin.GetToneMarkedPinyin(optMde.Pinyin, optMde.Tones);
                    if (!string.IsNullOrEmpty(optPinyin) && !corrPinyins.Contains(optPinyin))
                        return optPinyin;
                }
            }

            return "Error";
        }
        private async Task<string> GetRandomHSKWord()
        {
            List<string> hskWords = HSK.DefInst.AllHSKWords;
            // Same-length words are used if at least 4 exist, but the next check falls back to all
            // words below 10. With 6 same-length words, the pick comes from all HSK words; with
            // 12, only from the same-length ones.
            if (HSK.DefInst.AllHSKWords.Where(n => n.Length == Mde.Key.Length).Count() >= 4)
                hskWords = HSK.DefInst.AllHSKWords.Where(n => n.Length == Mde.Key.Length).ToList();

            if (hskWords.Count < 10)
                hskWords = HSK.DefInst.AllHSKWords;

            int rand = new Random(DateTime.Now.Millisecond).Next(hskWords.Count);
            return hskWords[rand];
        }

        private List<string> _knownWords = null;
        /// <summary>
        /// Caches the known words made only of hanzi on first use. The `length` argument is not
        /// used in filtering.
        /// </summary>
        private async Task<List<string>> GetKnownWordsList(int length)
        {
            if (_knownWords == null)
            {
                List<KnownWord> fcDBKnownWords = await KnownWordsList.DefInst.LoadList();
                _knownWords = fcDBKnownWords.Where(n => n.Key.ToCharArray().All(c => Model.Hanzi.ContainsHanzi(c.ToString()))).Select(n => n.Key).ToList();
            }

            // Tops a short list up to 10 entries with words from the first HSK level that are not
            // yet in it, in that level's order.
            if (_knownWords.Count <= 10)
            {
                int i = 0;
                string[] lvl1HSKWords = HSK.DefInst.HSKWordsInText[0];
                while (_knownWords.Count < 10)
                {
                    if (!_knownWords.Contains(lvl1HSKWords[i]))
                        _knownWords.Add(lvl1HSKWords[i]);

                    i++;
                }
            }

            return _knownWords;
        }
    }
}
