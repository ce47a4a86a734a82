/*
 * Builds the three faces and the multiple-choice options of a flashcard for a single Chinese
 * character, taken from a MiniDictEntry. GetContent loads the entry's database rows and then
 * chooses the front, center or back drawing routine. The back face combines stroke order,
 * components, headword, pinyin, definition, related words, look-alike characters and samples.
 * InitMultipleChoiceOptions fills the inherited MultipleChoiceOptions list and records the correct
 * slot or slots. Character distractors come from GetMCChar, and pinyin distractors come from
 * SetHanziPinyinOptions with GetRandomHanziPinyin. Distractors get harder once
 * FCItem.CorrectAnswersCount reaches FCSettings.DifficultOptionsTreshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorlaDex.Model;
using TorlaDex.Model.Annotator;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards.Config;
using TorlaDex.UI.TextPageAndHelpers;
using Xamarin.Forms;

namespace TorlaDex.UI.Flashcards
{
    public class HanziFlashcardViewModel : FlashcardViewModel
    {
        public HanziFlashcardViewModel(MiniDictEntry mde, FCItem fcItem, PELMETRAContentPage parent)
        {
            Mde = mde;
            // Only the first digit of Tones is parsed, so the pretty pinyin carries the first
            // syllable's tone; a non-digit first character makes Int32.Parse throw inside the
            // constructor.
            Pinyin = TorlaDex.Model.Pinyin.GetPrettyPinyin(mde.Pinyin, Int32.Parse(mde.Tones.Substring(0, 1)));
            Definition = mde.GetDefTrans();
            FCItem = fcItem;
            Parent = parent;
            MultipleChoiceOptions = new List<string>();
        }

        /// <summary>
        /// Entries are loaded before any face is drawn. Any exception is logged, and the stack as
        /// built so far is returned, so the caller always gets a view, possibly empty.
        /// </summary>
        public override async Task<View> GetContent(FCPage.Sides side)
        {
            StackLayout slContent = new StackLayout() { VerticalOptions = LayoutOptions.Center };

            try
            {
                await Mde.GetEntriesFromDB();

                if (side == FCPage.Sides.Back)
                {
                    await DrawBackSide(slContent);
                }
                else if (side == FCPage.Sides.Center)
                {
                    await DrawCenterSide(slContent);
                }
                else
                {
                    await DrawFrontSide(slContent);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }

            return slContent;
        }

        /// <summary>
        /// Front face: only the formatted dictionary entry, which lets the learner recall the
        /// character from its meaning.
        /// </summary>
        private async Task DrawFrontSide(StackLayout slContent)
        {
            try
            {
                PELMETRALabel lblDef = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
                lblDef.FormattedText = DictView.GetFormattedEntry(Mde, await Mde.GetEntriesFromDB(), true, true);
                slContent.AddChild(new ScrollView() { Content = lblDef , VerticalOptions=LayoutOptions.Center});   // need a scrollview here, since toolbar may cover the text
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// Center face: the headword in large type above the same formatted entry that the front
        /// face shows.
        /// </summary>
        private async Task DrawCenterSide(StackLayout slContent) {
            try
            {
                PELMETRALabel lblKey = new PELMETRALabel(Key) { FontSize = HEADWORD_FONT_SIZE, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                slContent.AddChild(lblKey);

                var lblDef = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
                lblDef.FormattedText = DictView.GetFormattedEntry(Mde, await Mde.GetEntriesFromDB(), true, true);
                slContent.AddChild(lblDef);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }

        /// <summary>
        /// Back face, top to bottom: stroke order if enabled, components grid, headword, pinyin,
        /// debug counter, definition with HSK and frequency info, related words, confusable
        /// characters, then samples. Failures are logged and leave the stack partly filled.
        /// </summary>
        private async Task DrawBackSide(StackLayout slContent)
        {
            try
            {
                slContent.Margin = 0;
                slContent.Padding = 0;
                slContent.Spacing = 0;

                Grid grdMainGrid = new Grid() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0) };

                AddStrokeOrderDiagramIfAvailable(slContent);

                slContent.AddChild(GetComponentsGrid(this.FCItem.Key));

                PELMETRALabel lblTopWord = new PELMETRALabel() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FormattedText = new FormattedString() };
                // One headword is shown when the settings display only one script or both scripts
                // are identical; otherwise simplified and traditional appear side by side. Entries
                // with several tones use plain text color, and the rest use the color of the first
                // syllable's tone.
                if (((Settings.SimplTrad == TradSimpl.SimpOnly) || (Settings.SimplTrad == TradSimpl.TradOnly)) || (Mde.KeySimpl == Mde.KeyTrad))
                {
                    lblTopWord.FormattedText.Spans.Add(new Span() { Text = Key, FontSize = HEADWORD_FONT_SIZE, ForegroundColor = this.Mde.HasMultipleTones() ? Settings.TextColor : Hanzi.GetToneColor(this.Mde, 0, false) });
                }
                else
                {
                    lblTopWord.FormattedText.Spans.Add(new Span() { Text = Mde.KeySimpl, FontSize = HEADWORD_FONT_SIZE, ForegroundColor = this.Mde.HasMultipleTones() ? Settings.TextColor : Hanzi.GetToneColor(this.Mde, 0, false) });
                    lblTopWord.FormattedText.Spans.Add(new Span() { Text = "     " });
                    lblTopWord.FormattedText.Spans.Add(new Span() { Text = Mde.KeyTrad, FontSize = HEADWORD_FONT_SIZE, ForegroundColor = this.Mde.HasMultipleTones() ? Settings.TextColor : Hanzi.GetToneColor(this.Mde, 0, false) });
                }

                // Tapping the headword reads the entry aloud through the parent page.
                lblTopWord.SetTapRecognizer(() => this.Mde.Speak(this.Parent));
                slContent.AddChild(lblTopWord);

                // add pinyin
                if (!Mde.IsDuoYin)
                {
                    slContent.AddChild(new PELMETRALabel() { Text = TorlaDex.Model.Pinyin.GetPrettyPinyin(this.Mde.Pinyin, Int32.Parse(this.Mde.Tones.Substring(0, 1))), CentralHorizontalAlignment = true, FontSize = 30 });
                }

                if (Globals.InDebugMode)
                {
                    AddCtnCorrect(slContent);
                }

                // add definition and examples
                var lblDef = new PELMETRALabel() { VerticalOptions = LayoutOptions.Start, CentralHorizontalAlignment = true };
                lblDef.FormattedText = DictView.GetFormattedEntry(Mde, await Mde.GetEntriesFromDB(), true, false);

                lblDef.FormattedText.Spans.Add(new Span() { Text = $"\r\n\r\n{await GetHskAndFreqString()}" });

                // The result is a run of lines of the form "word pinyins". Text up to the first
                // space, which is the first word, is set in hanzi size. Everything after it,
                // including the later lines, is set in pinyin size. For "好人 hǎorén\r\n你好 nǐhǎo"
                // only "好人" is large.
                string relatedWords = await GetWordsWithChar(Key);
                if (!string.IsNullOrEmpty(relatedWords))
                {
                    if (FCItem.IsNewItem)
                    {
                        lblDef.FormattedText.Spans.Add(new Span() { Text = $"\r\n\r\nPart of the following words you're studying:" });
                    }

                    int i = relatedWords.IndexOf(' ');

                    lblDef.FormattedText.Spans.Add(new Span() { Text = $"\r\n\r\n" }); // add new lines
                    lblDef.FormattedText.Spans.Add(new Span() { Text = relatedWords.Substring(0, i), FontSize = Settings.HanziFontSize });
                    lblDef.FormattedText.Spans.Add(new Span() { Text = relatedWords.Substring(i), FontSize = Settings.PinyinFontSize });
                }

                slContent.AddChild(lblDef);

                // Only the first character of Key is looked up for visually confusable characters.
                List<char> similarChars = await ConfusingHanzi.GetConfusingList(Key[0]);
                if (similarChars != null && similarChars.Count > 0)
                {
                    slContent.AddChild(new PELMETRALabel("Don't confuse with") { VerticalOptions = LayoutOptions.Start, CentralHorizontalAlignment = true });
                    slContent.AddChild(new PELMETRALabel(string.Join(" ", similarChars)) { FontSize = Settings.HanziFontSize, VerticalOptions = LayoutOptions.Start, CentralHorizontalAlignment = true });
                }

                AddSamples(slContent);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error);
            }
        }
        /// <summary>
        /// The diagram is sized to the parent page's width. Nothing is added when the setting is
        /// off or when no diagram comes back.
        /// </summary>
        private void AddStrokeOrderDiagramIfAvailable(StackLayout slContent)
        {
            if (Settings.ShowStrokeOrder)
            {
                View stroke = Hanzi.GetStrokeOrderDiagram(Key, Parent.Width, Parent, true);
                if (stroke != null)
                {
                    slContent.AddChild(stroke);
                }
            }
        }

        /// <summary>
        /// The back side asks for the character: one random slot out of four holds Key, and the
        /// other three are distinct GetMCChar results other than Key. Any other side asks for the
        /// reading.
        /// </summary>
        public override async Task InitMultipleChoiceOptions(FCPage.Sides side)
        {
            if (side == FCPage.Sides.Back)  // choose word
            {
                // choose unique word
                int correctIdx = new Random(DateTime.Now.Millisecond).Next(4);
                this.MCCorrectIndex = correctIdx;
                int pinyinIdx = 0;

                for (int i = 0; i < 4; i++)
                {
                    if (correctIdx == i)
                    {
                        MultipleChoiceOptions.Add(this.Key);
                        pinyinIdx++;
                    }
                    else
                    {
                        string opChar = await GetMCChar(MultipleChoiceOptions);
                        while (MultipleChoiceOptions.Contains(opChar) || opChar == this.Key) // don't add duplicates
                        {
                            opChar = await GetMCChar(MultipleChoiceOptions);
                        }

                        MultipleChoiceOptions.Add(opChar);
                    }
                }
            }
            else // choose pinyin
            {
                await SetHanziPinyinOptions();
            }
        }

        /// <summary>
        /// Up to three of the entry's readings are placed at distinct random positions among four
        /// slots. For two readings the positions might be {1, 3}, and slots 0 and 2 then get
        /// distractors.
        /// </summary>
        private async Task SetHanziPinyinOptions()
        {
            MultipleChoiceOptions.Clear();
            MCCorrectIndices.Clear();

            List<string> pinyins = await Mde.GetAllPrettyPinyins();

            // The loop runs until min(reading count, 3) distinct indices in 0–3 are chosen; with
            // no readings it stops at once.
            while (this.MCCorrectIndices.Count < Math.Min(pinyins.Count, 3))
            {
                int rdm = new Random(DateTime.Now.Millisecond).Next(4);
                if (!this.MCCorrectIndices.Contains(rdm))
                    this.MCCorrectIndices.Add(rdm);
            }

            int pinyinIdx = 0;

            for (int i = 0; i < 4; i++) // fill all options, to reduce the chance to guess correctly
            {
                if (this.MCCorrectIndices.Contains(i) && pinyinIdx < 3)
                {
                    MultipleChoiceOptions.Add(pinyins[pinyinIdx]);
                    pinyinIdx++;
                }
                else
                {
                    // The distractor pool narrows in stages: strictly similar readings first,
                    // looser similarity if fewer than four match, and only the entry's own
                    // toneless pinyin for well-known cards. With that last pool, distractors
                    // differ from the answer only by tone. The full list is used for new cards
                    // (one or fewer correct answers) or when the pool is empty.
                    List<string> pinyinOptions = TorlaDex.Model.Pinyin.CleanPinyinList.Where(n => TorlaDex.Model.Pinyin.PhoneticallySimilarNeu(n, Mde.Pinyin, true)).ToList(); // look for phonetically similar readings to make it more difficult
                    if (pinyinOptions.Count < 4)
                        pinyinOptions = TorlaDex.Model.Pinyin.CleanPinyinList.Where(n => TorlaDex.Model.Pinyin.PhoneticallySimilarNeu(n, Mde.Pinyin, false)).ToList(); // still not enough, now we are really looking for 'similar' readings.

                    // in particular for upper levels, we make it difficult, and include not only similar, but also same readings.
                    if (this.FCItem.CorrectAnswersCount >= FCSettings.DifficultOptionsTreshold && (await Mde.GetAllPinyins()).Count > 0)
                    {
                        pinyinOptions = new List<string>() { Mde.Pinyin };
                    }

                    if (this.FCItem.CorrectAnswersCount <= 1 || pinyinOptions.Count == 0)
                        pinyinOptions = TorlaDex.Model.Pinyin.CleanPinyinList;

                    string py;
                    // Each candidate is redrawn while it is already an option, matches one of the
                    // entry's readings in lower case, or is the "Error" result of
                    // GetRandomHanziPinyin.
                    do
                    {
                        py = await this.GetRandomHanziPinyin(pinyinOptions);
                    }
                    while (MultipleChoiceOptions.Contains(py) || (await Mde.GetAllPinyins()).Any(n => n.ToLowerInvariant() == py) || py == "Error");
                    MultipleChoiceOptions.Add(py);
                }
            }
        }

        /// <summary>
        /// Draws a syllable from the given pool with a random tone from 1 to 4, rejecting readings
        /// that the entry already has. There are up to 500 tries in the pool and then 500 in the
        /// full clean list, and "Error" is returned if all of them fail.
        /// </summary>
        private async Task<string> GetRandomHanziPinyin(List<string> pinyinOptions)
        {
            int cnt = 0;
            while (cnt++ < 500)
            {
                int RdIdx = new Random().Next(pinyinOptions.Count);
                string sp = pinyinOptions[RdIdx];
                int rdTone = new Random().Next(1, 5);
                string pp = TorlaDex.Model.Pinyin.GetPrettyPinyin(sp, rdTone);
                if (!(await Mde.GetAllPrettyPinyins()).Contains(pp))
                {
                    return pp;
                }
            }

            cnt = 0;
            while (cnt++ < 500) //fallback
            {
                int RdIdx = new Random().Next(TorlaDex.Model.Pinyin.CleanPinyinList.Count);
                string sp = TorlaDex.Model.Pinyin.CleanPinyinList[RdIdx];
                int rdTone = new Random().Next(1, 5);
                string pp = TorlaDex.Model.Pinyin.GetPrettyPinyin(sp, rdTone);
                if (!(await Mde.GetAllPrettyPinyins()).Contains(pp))
                {
                    return pp;
                }
            }

            return "Error";
        }

        /// <summary>
        /// Well-known cards draw a confusable character not yet in toExclude. Otherwise, learners
        /// with at least ten known characters get one of them at random. In every other case one of
        /// the first ten characters of the frequency list is returned, and the caller rejects
        /// repeats.
        /// </summary>
        private async Task<string> GetMCChar(List<string> toExclude)
        {
            if (this.FCItem.CorrectAnswersCount >= FCSettings.DifficultOptionsTreshold) // if we already are good in this char, choose a confusing char
            {
                List<char> confusingChars = await ConfusingHanzi.GetConfusingList(this.FCItem.cKey);
                confusingChars = confusingChars.Where(n => !toExclude.Contains(n.ToString())).ToList();

                if (confusingChars.Count > 0)
                {
                    int rdIdx = Globals.GetRandomInt(confusingChars.Count - 1);
                    return confusingChars[rdIdx].ToString();
                }
            }

            if (Settings.KnownChars.Length >= 10 && this.FCItem.CorrectAnswersCount < FCSettings.DifficultOptionsTreshold) // for not-so-advanced users show a couple of easier char options that they learned
            {
                int rdIdx = (new Random(DateTime.Now.Millisecond)).Next(Settings.KnownChars.Length);
                return Settings.KnownChars.Substring(rdIdx, 1);
            }

            // choose from text frequency list
            int RdIdx = (new Random(DateTime.Now.Millisecond)).Next(10);
            return Hanzi.FrequencyList.Substring(RdIdx, 1);
        }

        /// <summary>
        /// Collects multi-character words that contain hanzi from the flashcard collection and the
        /// starred and known lists, removes duplicates, and returns one "word pinyins" line per
        /// word. A failing word is logged and skipped; an outer failure returns what was built so
        /// far.
        /// </summary>
        public async Task<string> GetWordsWithChar(string hanzi)
        {
            string res = "";

            try
            {
                // The flashcard lookup uses only the first character, while the starred and known
                // filters match the whole hanzi string.
                List<string> words = (await FlashcardItemsCollection.GetAllWordsContaining(hanzi[0]));
                words.AddRange(StarredWordsList.DefInst.KeyList.Where(n => n.Length > 1 && n.Contains(hanzi)).ToList());
                words.AddRange(KnownWordsList.DefInst.KeyList.Where(n => n.Length > 1 && n.Contains(hanzi)).ToList());

                words = words.Distinct().ToList();
                foreach (string w in words)
                {
                    try
                    {
                        if (w.Contains("*"))    // known chars -> go back front chararacter
                            continue;
                        MiniDictEntry mde = Globals.MiniDict.GetEntry(w, true);
                        List<string> pinyins = await mde.GetAllPrettyPinyins();
                        res += $"{w} {string.Join(" ", pinyins)}\r\n";
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("GetWordsWithChar(" + hanzi + ")", ex);
                    }
                }
            }
            catch (Exception ex1)
            {
                Logger.LogException("GetWordsWithChar(" + hanzi + ")", ex1);
            }

            return res;
        }
    }
}
