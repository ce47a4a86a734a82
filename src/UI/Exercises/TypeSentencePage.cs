/*
 * Shows one sentence of an article, in characters or in pinyin depending on ToType, and grades the
 * learner's attempt to type it as Chinese characters or as pinyin with tone numbers. The
 * constructor fixes the mode and builds a vertical stack whose contents and order depend on it.
 * Every edit of txtInput goes through TxtInput_TextChanged, which routes to CorrectHanzi for the
 * two character modes or to CorrectPinyin for the two pinyin modes. Both checkers color the typed
 * text into lblInput, set lblResult, and serve hints when the input ends in a question mark. A
 * true result leads to Finished. Hint code rewrites txtInput.Text, so the handler runs again on
 * the new text.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.Exercises
{
    /// <summary>
    /// Page to enter an individual sentence in an article
    /// </summary>
    public class TypeSentencePage : ExerciseBaseView
    {
        /// <summary>
        /// The single input box; both hint paths read its Text and write back to it.
        /// </summary>
        private Entry txtInput;
        /// <summary>
        /// lblInput holds the green/red comparison built by the checkers; lblCorrect is added to
        /// the layout only in the pinyin modes.
        /// </summary>
        private PELMETRALabel lblInput, lblCorrect;
        /// <summary>
        /// Revealable solution whose concrete type is chosen per mode in the constructor.
        /// </summary>
        private ShowHideLabel lblShowHide;
        /// <summary>
        /// Translation of the sentence; it is placed above the entry in character modes and below
        /// it in pinyin modes, and it is hidden again on a final or correct check.
        /// </summary>
        private ShowHideTranslation lblTranslation;

        /// <summary>
        /// Type of input
        /// </summary>
        public enum ToType {
            /// <summary>
            /// type pinyin for chars
            /// </summary>
            PinyinFromChars = 0,
            /// <summary>
            /// type chars in chars
            /// </summary>
            CharsFromChars = 1,
            /// <summary>
            /// type chars for pinyin
            /// </summary>
            CharsFromPinyin = 2,
            /// <summary>
            /// type pinyin for pinyin and chars (used in milestones)
            /// </summary>
            PinyinFromEverything = 3
        }

        /// <summary>
        /// Index of the sentence in the article to practice
        /// </summary>
        public int SentIdx { get; }
        /// <summary>
        /// Set once in the constructor; it decides the layout, which checker runs and how hints
        /// behave.
        /// </summary>
        private ToType WhatToType { get; }
        private PELMETRAMainMenuButton btnShowHint;
        private Color Yellow { get; } = Settings.DarkMode ? Color.Yellow : Color.FromRgb(204, 204, 0);
        /// <summary>
        /// Reference for the character modes, recomputed on every access with newlines removed.
        /// </summary>
        private string SentHanzi => Annotation.Sentences[SentIdx].RemoveNewLine();
        private string SentPinyin => Annotation.GetPrettyPinyin(SentIdx);
        /// <summary>
        /// Tone-marked pinyin that feeds SentPrettyPinyinToneNrs, the reference for the pinyin
        /// modes.
        /// </summary>
        private string SentPinyinSeperated => Annotation.GetToneMarkedPinyin(SentIdx);

        // lower case, everything tightly packed together
        private string SentPrettyPinyinToneNrs => Model.Pinyin.GetSentencePrettyPinyin(SentPinyinSeperated.Trim(' '), false);

        /// <summary>
        /// Create lesson exercise
        /// </summary>
        /// <param name="sentIdx">article sentence index</param>
        /// <param name="toType">input type for input entry</param>
        /// <param name="parentPage">source page (for go-back arrows)</param>
        public TypeSentencePage(int sentIdx, ToType toType, PELMETRAContentPage parentPage)
            : base()
        {
            // what to render
            txtInput = new Entry { Keyboard = Keyboard.Plain, HorizontalTextAlignment = TextAlignment.Center };
            // Sits below the entry and is rewritten on each check with one span per typed
            // position.
            lblInput = new PELMETRALabel { CentralHorizontalAlignment = true };
            lblCorrect = new PELMETRALabel { CentralHorizontalAlignment = true };
            // Passed to SetContent separately from the scrolling stack.
            btnShowHint = new PELMETRAMainMenuButton("Show Hint", true);

            // needed
            lblTranslation = new ShowHideTranslation(sentIdx);

            // These are set before the switch and the stack building below, because both read
            // WhatToType and SentIdx.
            ParentPage = parentPage;
            WhatToType = toType;
            SentIdx = sentIdx;

            // theme
            BackgroundColor = Settings.BackgroundColor;

            // events
            btnShowHint.Clicked += BtnShowHint_Clicked;

            // prepare stack
            var s = new StackLayout();
            // All four enum values are covered, so these stay empty only for a value outside the
            // enum.
            string inputTitle = "", infoText = "", inputText = "";
            // PinyinFromChars and CharsFromChars show the characters as the source, while the
            // other two modes show the pretty pinyin.
            switch (WhatToType)
            {
                case ToType.PinyinFromChars:
                    inputTitle = "Pinyin (with tone numbers)";
                    infoText = "Since most keyboards don't support writing accents, we use tone numbers for input; e.g. mā=ma1, má=ma2, mǎ=ma3, mà=ma4, ma[neutral tone]=ma5. You can type \"v\" inste3ad of \"ü\".";
                    inputText = Annotation.GetSentenceNoNewLine(SentIdx);
                    break;
                case ToType.CharsFromChars:
                    inputTitle = "Chinese characters";
                    infoText = "You'll need a Chinese keyboard. Depending on what you want to practice, you can use a Pinyin keyboard or a Chinese handwriting keyboard. You can ignore punctuation marks.";
                    inputText = Annotation.GetSentenceNoNewLine(SentIdx);
                    break;
                case ToType.CharsFromPinyin:
                    inputTitle = "Chinese characters";
                    infoText = "You'll need a Chinese keyboard. Depending on what you want to practice, you can use a Pinyin keyboard or a Chinese handwriting keyboard. You can ignore punctuation marks.";
                    inputText = Annotation.GetPrettyPinyin(SentIdx);
                    break;
                case ToType.PinyinFromEverything:
                    inputTitle = "Pinyin with tone numbers";
                    infoText = "Replace the accents with numbers; e.g. mā=ma1, má=ma2, mǎ=ma3, mà=ma4, ma[neutral tone]=ma5";
                    inputText = Annotation.GetPrettyPinyin(SentIdx);
                    break;
            }
            // text and info button
            var cgt = PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Auto, GridLength.Auto });
            cgt.HorizontalOptions = LayoutOptions.Center;
            // The explicit line break keeps the mode name on a second line of the prompt.
            cgt.AddChild(new PELMETRALabel($"Can you write this sentence \r\nin {inputTitle}?") { CentralHorizontalAlignment = true, VerticalOptions = LayoutOptions.Center }, 0);
            // The info button receives ParentPage along with the mode-specific help text.
            cgt.AddChild(new PELMETRAInfoButton(infoText, ParentPage), 1);
            s.AddChild(cgt);
            
            // input sentence
            var lblInp = new PELMETRALabel(inputText) { CentralHorizontalAlignment = true };
            s.AddChild(lblInp);
            // Character sources get the Hanzi font size and CharsFromPinyin gets the pinyin size;
            // PinyinFromEverything keeps the default.
            if (WhatToType == ToType.CharsFromChars || WhatToType == ToType.PinyinFromChars)
                lblInp.FontSize = Settings.HanziFontSize;
            else if (WhatToType == ToType.CharsFromPinyin)
                lblInp.FontSize = Settings.PinyinFontSize;

            // translation
            if ((WhatToType == ToType.CharsFromChars || WhatToType == ToType.CharsFromPinyin))
                s.AddChild(lblTranslation);

            // entry box
            txtInput.BackgroundColor = Color.Black;
            txtInput.TextColor = Color.White;
            // Focus is requested here and again in OnSizeAllocated on each layout pass.
            txtInput.Focus();
            s.AddChild(txtInput);
            // The handler is attached only after setup, so building the page grades nothing.
            txtInput.TextChanged += TxtInput_TextChanged;

            // translation
            if (WhatToType == ToType.PinyinFromChars || WhatToType == ToType.PinyinFromEverything)
                s.AddChild(lblTranslation);

            // lblInput is added for every mode; lblCorrect follows it only when pinyin is typed.
            s.AddChild(lblInput);
            if (WhatToType == ToType.PinyinFromChars || WhatToType == ToType.PinyinFromEverything)
                s.AddChild(lblCorrect);
            // CharsFromChars reveals the pinyin, CharsFromPinyin reveals the characters, and both
            // pinyin modes get a plain label built below.
            if (WhatToType == ToType.CharsFromChars)
                lblShowHide = new ShowHidePinyin(SentIdx);
            else if (WhatToType == ToType.CharsFromPinyin)
                lblShowHide = new ShowHideHanzi(SentIdx);
            else
            {
                // The label shows the tone-number reference converted with the flag set to true,
                // followed by the exact string the checker compares against.
                string solution = Model.Pinyin.GetSentencePrettyPinyin(SentPrettyPinyinToneNrs, true);
                lblShowHide = new ShowHideLabel("Tap to show solution", solution + "\r\nYou have to type:\r\n" + SentPrettyPinyinToneNrs, false);
                lblShowHide.FontSizeShown = Settings.PinyinFontSize;
            }
            s.AddChild(lblShowHide);
            // lblResult comes from the base view and is placed last in the stack.
            s.AddChild(lblResult);

            // layout
            SetContent(new ScrollView() { Content = s }, btnShowHint);
        }

        /// <summary>
        /// Character modes ask CorrectHanzi for a hint directly. Pinyin modes pass the current text
        /// with "?" appended, so CorrectPinyin's question-mark branch fills in the next reference
        /// character.
        /// </summary>
        private async void BtnShowHint_Clicked(object sender, EventArgs e)
        {
            if (WhatToType == ToType.CharsFromChars || WhatToType == ToType.CharsFromPinyin)
                await CorrectHanzi(true, true);
            else // PinyinFromChars, PinyinFromEverything
                CorrectPinyin(true, false, txtInput.Text + "?");
        }

        /// <summary>
        /// To know when to show the tutorial
        /// </summary>
        /// <param name="width">width of the page</param>
        /// <param name="height">height of the page</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            // This runs on every size allocation, so focusing, hiding the translation and the
            // tutorial request all repeat with it.
            base.OnSizeAllocated(width, height);
            // to fix double keyboard problem
            txtInput?.Focus();
            // The translation starts hidden and is collapsed again whenever the layout changes.
            lblTranslation?.ShowText(false);
            if (WhatToType == ToType.CharsFromChars || WhatToType == ToType.CharsFromPinyin)
                PELMETRATutorialToast.Show("TypeCharacters", "Type \"？\" to get a hint for the next character");
            else // PinyinFromChars, PinyinFromEverything
                PELMETRATutorialToast.Show("TypeCharacters", "Type \"?\" to get a hint for the next word");
        }

        /// <summary>
        /// Handles every change to the entry, including changes made by the hint code. An input
        /// ending in "?" is treated as a hint request and is never graded for completion.
        /// </summary>
        private async void TxtInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text, for example after deleting everything, is ignored.
            if (txtInput.Text.Length > 0)
            { 
                // if ends with "?"
                var editedText = txtInput.Text;
                // Both the full-width and the ASCII question mark count.
                if (editedText.EndsWithAny("？?"))
                {
                    if (WhatToType == ToType.CharsFromChars || WhatToType == ToType.CharsFromPinyin)
                    {
                        // A hint is given only if the "?" lies within the sentence and the
                        // sentence does not have a real question mark at that position. Example:
                        // for 你好吗？ and input 你? the length is 2 and SentHanzi[1] is 好, so a hint
                        // follows. In every other case the keystroke is dropped by the return
                        // below.
                        if (editedText.Length <= SentHanzi.Length && SentHanzi[editedText.Length - 1] != '？' && SentHanzi[editedText.Length - 1] != '?')
                        {
                            // CorrectHanzi strips the "?" only in its local copy. In
                            // CharsFromPinyin mode it writes the next character into the box;
                            // otherwise it only shows a toast, so the leftover "?" is removed
                            // here.
                            await CorrectHanzi(true, true);
                            if (txtInput.Text.EndsWithAny("？?"))
                                txtInput.Text = txtInput.Text.Substring(0, txtInput.Text.Length - 1);
                        }
                    }
                    else // type pinyin or pinyin and chars
                    {
                        // The same rule as for characters, measured against the tone-number
                        // reference.
                        if (editedText.Length <= SentPrettyPinyinToneNrs.Length && SentPrettyPinyinToneNrs[editedText.Length - 1] != '？' && SentPrettyPinyinToneNrs[editedText.Length - 1] != '?')
                        {
                            // The question-mark branch of CorrectPinyin swaps the "?" for the
                            // reference character at that position. Example: for a reference
                            // ni3hao3, the input n? becomes ni.
                            CorrectPinyin(true, false);
                        }
                    }
                    // Hint requests end here, so a "?" keystroke never triggers Finished.
                    return;
                }
                
                // Only the last typed character decides whether a check runs now.
                char currentChar = txtInput.Text[txtInput.Text.Length - 1];
                if (WhatToType == ToType.CharsFromChars || WhatToType == ToType.CharsFromPinyin)
                {
                    // chars, but not latin chars
                    if (Regex.IsMatch(currentChar.ToString(), "^[a-zA-Z]+$"))
                        return;

                    // An exact or punctuation-insensitive match finishes the exercise.
                    if (await CorrectHanzi(true))
                        Finished();
                }
                else // type pinyin or chars + pinyin
                {
                    // only check if we have enough characters if they typed the first letter FROM the end of the sentence
                    var numPinyinLetters = Annotation.GetToneMarkedPinyin(SentIdx).Length;
                    // we can't check for remaining characters since they might add/omit spaces
                    bool appendY = "。，、：？！:!?\n、 .,-".Contains(currentChar.ToString());
                    // Because of short-circuiting, CorrectPinyin, and with it the lblInput
                    // coloring, does not run for ordinary keystrokes before that point.
                    if ((txtInput.Text.Length >= numPinyinLetters || appendY) && CorrectPinyin(true))
                        Finished();
                }
            }
        }

        /// <summary>
        /// Replaces the input with the reference prefix of the same length, capped at the reference
        /// length, after a delay passed to StartDelayed as 2, and moves the cursor to the end.
        /// </summary>
        private void ShowHintPinyin(string input)
        {
            string hintText = SentPrettyPinyinToneNrs.Substring(0, Math.Min(SentPrettyPinyinToneNrs.Length, input.Length));
            Globals.StartDelayed(() =>
            {
                txtInput.Text = hintText;
                txtInput.CursorPosition = hintText.Length;
            }, 2);
        }

        /// <summary>
        /// The listed characters are trimmed only at the ends, then the text is lowercased and
        /// every inner space is removed. Example: " Ni3 Hao3! " becomes "ni3hao3".
        /// </summary>
        private string ClearString(string s)
        {
            return s.Trim(new char[] { '\n', ' ', ':', '.', ',', ';', '!', '?', '(', ')', '"' }).ToLowerInvariant().Replace(" ", "");
        }

        /// <summary>
        /// Checks text input for correctness - for pinyin or everything into chars
        /// </summary>
        /// <param name="instantCheck">if true, check  as soon as possible</param>
        /// <param name="showHint">show first character / further correct one</param>
        /// <returns>true if correct</returns>
        private async Task<bool> CorrectHanzi(bool instantCheck, bool showHint = false)
        {
            // A null entry text is treated as empty.
            string input = txtInput.Text ?? "";
            bool res = false;
            // Input and sentence pass through the same character list, so punctuation, quotes,
            // full-width spaces and whitespace do not affect the normalized comparison; only the
            // input is also trimmed.
            string inputUnformatted = input.ReplaceAll("' „”'\"\t'（）()\u3000\u3000“…。，、：？！:!?\n、 .,-", "").ToLowerInvariant().Trim();
            string sentUnformatted = SentHanzi.ReplaceAll("' „”'\"\t'（）()\u3000\u3000“…。，、：？！:!?\n、 .,-", "").ToLowerInvariant();

            // prefer showing what's typed including control characters
            string use, against;
            // best match for unformatted pinyin overall (includes spaces, case)
            if (SentHanzi.StartsWith(input))
            {
                // When the raw input is a prefix of the sentence, it is compared raw so that typed
                // punctuation lines up; otherwise both normalized forms are compared.
                use = input;
                against = SentHanzi;
            }
            else
            {
                use = inputUnformatted;
                against = sentUnformatted;
            }

            var fs = new FormattedString();
            // Position by position, a match shows the reference character in green, a mismatch
            // shows the reference character in red, and input past the end shows the typed
            // character in red. Example: input 你们 against 你好吗 gives a green 你 and a red 好.
            for (int i = 0; i < use.Length; ++i)
            {
                if (against.Length > i && use.Substring(i, 1) == against.Substring(i, 1).ToLowerInvariant())
                    fs.Spans.Add(new Span { Text = against.Substring(i, 1), ForegroundColor = Color.Green, FontSize = Settings.HanziFontSize });
                else if (against.Length > i)
                    fs.Spans.Add(new Span { Text = against.Substring(i, 1), ForegroundColor = Color.Red, FontSize = Settings.HanziFontSize });
                else
                    fs.Spans.Add(new Span { Text = use.Substring(i, 1), ForegroundColor = Color.Red, FontSize = Settings.HanziFontSize });
            }
            lblInput.FormattedText = fs;

            // An answer counts as correct when it matches exactly or after normalization, so
            // missing punctuation is accepted.
            if (input == SentHanzi || inputUnformatted == sentUnformatted)
            {
                lblResult.Text = "Correct!";
                lblResult.TextColor = Color.Green;
                res = true;
                // Unfocusing hides the keyboard once the answer is right.
                txtInput.Unfocus();
            }
            else
            {
                // A non-instant check reports the mistake; instant checks stay quiet unless a hint
                // is asked for.
                if (!instantCheck)
                {
                    lblResult.Text = "There's a mistake in your answer!";
                    lblResult.TextColor = Color.Red;
                }
                else
                {
                    lblResult.Text = "";
                    // Applies the same "?" rule as the text handler and turns a trailing "?" into
                    // a hint request.
                    if (input.EndsWithAny("？?") && input.Length <= SentHanzi.Length && SentHanzi[input.Length - 1] != '？' && SentHanzi[input.Length - 1] != '?')
                    {
                        // remove "?"
                        input = input.Substring(0, input.Length - 1);
                        showHint = true;
                    }
                    if (showHint)
                    {
                        try
                        {
                            // CharsFromPinyin appends the next sentence character, from the raw
                            // sentence when the raw input is a prefix, otherwise from the
                            // normalized sentence. Reading past the end throws and is caught
                            // below.
                            if (WhatToType == ToType.CharsFromPinyin)
                            {
                                // just add first chars in Hanzi in first string that matches
                                if (SentHanzi.StartsWith(input))
                                    txtInput.Text = input + SentHanzi[input.Length];
                                else if (sentUnformatted.StartsWith(inputUnformatted))
                                    txtInput.Text = input + sentUnformatted[inputUnformatted.Length];
                            }
                            else // show next pinyin hint (even if there's a space following after pinyin part starts)
                            {
                                // CharsFromChars instead looks up the next character and shows its
                                // readings without changing the input.
                                string newChar = "";
                                if (SentHanzi.StartsWith(input))
                                    newChar = SentHanzi.Substring(input.Length, 1);
                                else if (sentUnformatted.StartsWith(inputUnformatted))
                                    newChar = sentUnformatted.Substring(inputUnformatted.Length, 1);
                                else
                                {
                                    PELMETRAToast.Show("Your input isn't correct. Please delete any mistakes (indicated by red text) first.", true);
                                    // This early return also skips hiding the translation at the
                                    // end.
                                    return false;
                                }

                                // Characters missing from MiniDict are shown as they are, because
                                // no pinyin is available for them.
                                if (!Globals.MiniDict.ContainsEntry(newChar))
                                    PELMETRAToast.Show(newChar, true);
                                else
                                {
                                    var pinyins = await Globals.MiniDict.GetEntry(newChar).GetAllPrettyPinyins();
                                    PELMETRAToast.Show("Pinyin for the next character: " + string.Join(", ", pinyins), true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures, such as an index past the sentence end, are logged and
                            // shown as a short toast instead of being raised.
                            Logger.LogException(ex, Logger.LogType.Error, "CorrectHanzi");
                            PELMETRAToast.Show("Error - can't show hint", false);
                        }
                    }
                }
            }
            // On a final or correct check the translation is hidden, and CharsFromPinyin also
            // hides the character reveal.
            if (!instantCheck || res)
            {
                lblTranslation.ShowText(false);
                if (WhatToType == ToType.CharsFromPinyin)
                    lblShowHide.IsVisible = false;
            }

            return res;
        }

        /// <summary>
        /// Checks text input for correctness - for chars into pinyin or everything
        /// </summary>
        /// <param name="instantCheck">if true, check  as soon as possible</param>
        /// <param name="showHint">show first character / further correct one</param>
        /// <param name="input">user input if not from text box</param>
        /// <returns>true if correct</returns>
        private bool CorrectPinyin(bool instantCheck, bool showHint = false, string input = "")
        {
            // An empty argument means the box is read instead, so callers cannot grade an empty
            // string passed explicitly.
            if (input == "")
                input = txtInput.Text ?? "";

            // The reference is read once here because the getter rebuilds it on every access.
            string refText = SentPrettyPinyinToneNrs;

            // characters
            if (input.EndsWithAny("？?") && input.Length <= refText.Length && refText[input.Length - 1] != '？' && refText[input.Length - 1] != '?')
            {
                // A "?" is replaced by the reference character at its position. If that character
                // is a space, the one after it is appended as well. Example: for a reference "ni3
                // hao3", the input ni3? becomes "ni3 h".
                int l = input.Length;
                // if the question mark should be after a char, add char
                input = input.Substring(0, l - 1) + refText[l - 1];
                if (input.EndsWith(" ") && refText.Length > input.Length) // if we're in a space, the rest is not very interesting
                    input = input + refText[input.Length];
                // Writing Text raises TextChanged again with the completed input.
                txtInput.Text = input;
            }

            bool res = false;

            // Only the input is trimmed, while the reference keeps its spaces. Positions are
            // compared by index, so one extra or missing space turns every later position red.
            string inputLowerTrim = input.ToLowerInvariant().Trim();
            string refLower = refText.ToLowerInvariant();
            var fs = new FormattedString();
            for (int i = 0; i < inputLowerTrim.Length; ++i)
            {
                // The same green/red scheme as CorrectHanzi, here against the original-case
                // reference text.
                if (refLower.Length > i && inputLowerTrim.Substring(i, 1) == refLower.Substring(i, 1).ToLowerInvariant())
                    fs.Spans.Add(new Span { Text = refText.Substring(i, 1), ForegroundColor = Color.Green, FontSize = Settings.HanziFontSize });
                else if (refLower.Length > i)
                    fs.Spans.Add(new Span { Text = refText.Substring(i, 1), ForegroundColor = Color.Red, FontSize = Settings.HanziFontSize });
                else
                    fs.Spans.Add(new Span { Text = inputLowerTrim.Substring(i, 1), ForegroundColor = Color.Red, FontSize = Settings.HanziFontSize });
            }
            lblInput.FormattedText = fs;

            // Only case and surrounding spaces are forgiven; inner spacing must match the
            // reference exactly.
            if (inputLowerTrim.Trim() == refLower.Trim())
            {
                lblResult.Text = "Correct!";
                lblResult.TextColor = Color.Green;
                // The solution label is hidden once the answer is right.
                lblShowHide.IsVisible = false;
                res = true;

                // avoid 2x keyboard animation
                txtInput.Unfocus();
            }
            else
            {
                if (!instantCheck)
                {
                    lblResult.Text = "There's a mistake in your answer!";
                    lblResult.TextColor = Color.Red;
                }
                else
                {
                    lblResult.Text = "";

                    try
                    {
                        if (showHint)
                        {
                            // A hint is given only when the input is a case-insensitive prefix.
                            // The next space-delimited word is appended after a separating space.
                            // Example: for "ni3 hao3 ma5" and input ni3, the box becomes "ni3
                            // hao3".
                            if (SentPrettyPinyinToneNrs.ToLowerInvariant().StartsWith(input.ToLowerInvariant()))
                            {
                                // input + " " + ... works only for TypePinyin, TypePinyinAndCharacters
                                string nextPinyin = SentPrettyPinyinToneNrs.Substring(input.Length).Trim(' ');
                                string addText = nextPinyin;
                                if (nextPinyin.IndexOf(' ') >= 0)
                                    addText = nextPinyin.Substring(0, nextPinyin.IndexOf(' '));
                                if (!input.EndsWith(" ") && input.Length > 0)
                                    input = input + " ";
                                txtInput.Text = input + addText;
                                // update
                                CorrectPinyin(true, false, input + addText);
                            }
                            else
                            {
                                PELMETRAToast.Show("Your input isn't correct. Please delete any mistakes (indicated by red text) first.", true);
                                // Returns before the translation handling, just as the character
                                // checker does.
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors in building the hint are logged and shown as a short toast
                        // instead of being raised.
                        Logger.LogException(ex, Logger.LogType.Error, "CorrectPinyin");
                        PELMETRAToast.Show("Error - can't show hint", false);
                    }
                }
            }

            // The translation is hidden on a final check or a correct answer.
            if (!instantCheck || res)
                lblTranslation.ShowText(false);

            return res;
        }
    }
}
