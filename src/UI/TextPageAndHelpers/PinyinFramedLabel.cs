/*
 * A one-cell grid that shows, for one character of a dictionary entry, its pinyin or its
 * other-script form, coloured by tone from Settings. The constructor adds the label, wires an
 * optional tap callback and calls Init, which builds the displayed text and colour. Whether the
 * pinyin shows is stored only in the first span's foreground colour: transparent means hidden, and
 * a hidden cell gets a gray background unless the pinyin setting is Hide. The visibility methods
 * read or write that span, so they need Init to have set FormattedText, and they fail once CleanUp
 * has run.
 */
using TorlaDex.Model;
using System;
using System.Linq;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.TextPageAndHelpers
{
    public class PinyinFramedLabel : Grid
    {
        public PinyinFramedLabel(MiniDictEntry annWord, int posInWord, bool forcePinyin, Action<MiniDictEntry, int> onTapped)
        {
            // For a non-hanzi entry the grid stays empty and Init is never called, so AnnWord
            // stays null and the label has no spans.
            if (!annWord.IsHanziEntry) {
                return;
            }
            _forcePinyin = forcePinyin;

            RowDefinitions.Add(new RowDefinition() { Height = PELMETRAGridLength.Star, });

            ColumnDefinitions.Add(new ColumnDefinition() { Width = PELMETRAGridLength.Star, });

            Children.Add(this.lblPinyin);

            lblPinyin.VerticalOptions = LayoutOptions.End;

            lblPinyin.HorizontalOptions = LayoutOptions.End;

            this.ColumnSpacing = 0;
            if (onTapped != null) {
                GestureRecognizers.Add(
               new TapGestureRecognizer {
                   Command = new Command(() => {
                       // The tap passes back the entry and this character's index so the caller
                       // can tell which character of a multi-character word was tapped.
                       onTapped?.Invoke(annWord, posInWord);
                   })
               });
            }
                
            this.lblPinyin.FormattedText = new FormattedString() { Spans = { this.TextSpan } };

            this.Init(annWord, posInWord, forcePinyin);

            this.SizeChanged += PinyinFramedLabel_SizeChanged;
        }

        private void PinyinFramedLabel_SizeChanged(object sender, EventArgs e)
        {
            // The label tracks the grid's width so that the Start, End or Center alignment from
            // GetTextAlignment applies across the whole cell.
            this.lblPinyin.WidthRequest = this.Width;
        }

        public MiniDictEntry AnnWord { get; set; }
        public int PositionInWord { get; set; }
        private Color _toneColor;
        private Color ToneColor
        {
            set
            {
                _toneColor = value;
            }
            get
            {
                // The stored tone colour is used only when both tone-colour settings are on;
                // otherwise the plain text colour is returned.
                if (!Settings.ToneColor || !Settings.ToneColorPinyin) { return Settings.TextColor; }
                return _toneColor;
            }
        }
        

        public char HanziChar
        {
            get
            {
                return this.AnnWord.GetKeyChar(this.PositionInWord);
            }
        }

        bool _forcePinyin;

        public void CleanUp()
        {
            try
            {
                this.lblPinyin.Text = "";
                this.lblPinyin.FormattedText = null;
                // After this, any method that touches lblPinyin throws; only IsPinyinVisible
                // catches that and reports false.
                this.lblPinyin = null;
                this.TextSpan = null;
                this.RowDefinitions.Clear();
                this.ColumnDefinitions.Clear();
            } catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "CleanUp");
            }
        }
        Label lblPinyin = new Label { };
        Span TextSpan { get; set; } = new Span { FontSize = Settings.PinyinFontSize };

        public void Init(MiniDictEntry annWord, int posInWord, bool forcePinyin = false)
        {
            if (!annWord.IsHanziEntry) {
                return;
            }
            _forcePinyin = forcePinyin;
            this.AnnWord = annWord;
            this.PositionInWord = posInWord;
            lblPinyin.HorizontalTextAlignment = GetTextAlignment();

            if (!annWord.IsHanziEntry) {
                TextSpan.Text = ".";
                TextSpan.ForegroundColor = Color.Transparent;
                BackgroundColor = Color.Transparent;
                lblPinyin.FormattedText = new FormattedString() { Spans = { this.TextSpan } };
                return;
            }

            try
            {

                ToneColor = Hanzi.GetToneColor(annWord, posInWord,true);
                var knownChar = Settings.KnownChars;
                var t = Settings.KnownChars.Contains(HanziChar.ToString());
                var tempColor = ToneColor;
                if (!ShouldPinyinBeVisible())
                {
                    tempColor = Color.Transparent;
                    BackgroundColor = PinyinInvisibleBackgroundColor;
                }
                // The pinyin syllable and tone for this position are combined into toned pinyin,
                // then lowercased.
                string txt = Pinyin.GetPrettyPinyin(annWord.GetPinyinCharForAnnotation(posInWord), annWord.GetToneForAnnotation(posInWord)).ToLowerInvariant();
                // Multi-reading words show "?" instead of a possibly wrong reading, but only when
                // such words are not to be annotated and the saved text is editable.
                if (this.AnnWord.IsDuoYin && !Settings.AnnotateDuoYinCi && Annotation.SavedText.CanBeEdited) {
                    txt = "?";
                }

                // With this setting the cell shows the character in the other script instead of
                // pinyin: the simplified form when Traditional is on, the traditional form
                // otherwise, and nothing when both forms match.
                if (Settings.ShowAlternateCharset) {
                    if (this.AnnWord.KeySimpl.Substring(posInWord, 1) != this.AnnWord.KeyTrad.Substring(posInWord, 1)) {
                        if (Settings.Traditional) {
                            txt = this.AnnWord.KeySimpl.Substring(posInWord, 1);
                        } else {
                            txt = this.AnnWord.KeyTrad.Substring(posInWord, 1);
                        }
                    } else {
                        txt = "";
                    }
                }
                TextSpan.ForegroundColor = tempColor;
                // The shown span is a new Span, not TextSpan, and the visibility methods below act
                // on it through Spans[0].
                this.lblPinyin.FormattedText = new FormattedString() { Spans = { new Span { Text = txt, FontSize = Settings.PinyinFontSize, ForegroundColor = tempColor } } };
            } catch (Exception ex)
                {
                Logger.LogException(ex,Logger.LogType.Error, "Init");
            }
        }

        private bool ShouldPinyinBeVisible()
        {
            if (Settings.ShowPinyin == ShowPinyinOptions.Always) { return true; }
            if (Settings.ShowPinyin == ShowPinyinOptions.Hide) { return false; }
            // In the remaining mode, pinyin shows only when the character is not in KnownChars and
            // _forcePinyin is false.
            return (!Settings.KnownChars.Contains(HanziChar.ToString()) && !this._forcePinyin);
        }

        TextAlignment GetTextAlignment()
        {

            // Edge characters of a word lean toward their neighbours: for a three-character key,
            // positions 0, 1 and 2 get End, Center and Start; a one-character key is centered.
            if (this.PositionInWord == 0 && this.AnnWord.Key.Length > 1) { return TextAlignment.End; }

            if (this.PositionInWord == this.AnnWord.Key.Length - 1 && this.AnnWord.Key.Length > 1) { return TextAlignment.Start; }

            return TextAlignment.Center;
        }

        public void CorrectVisibility()
        {
            var vis = ShouldPinyinBeVisible();
            var o = IsPinyinVisible;
            // Toggling only on a mismatch keeps repeated calls from flipping a cell that is
            // already correct.
            if (ShouldPinyinBeVisible()!=IsPinyinVisible)
            {
                ToggleVisibility();
            }
        }

        public void SetToneColor()
        {
            if (ShouldPinyinBeVisible())
            {
                // Hidden cells are skipped so a colour change cannot make their transparent text
                // visible.
                this.lblPinyin.FormattedText.Spans[0].ForegroundColor = ToneColor;
            }
        }
        public bool IsPinyinVisible
        {
            get
            {
                try
                {
                    // Any text colour other than transparent counts as visible; a missing label or
                    // span is reported as not visible.
                    return (this.lblPinyin.FormattedText.Spans[0].ForegroundColor != Color.Transparent);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        public void ToggleVisibility()
        {
            if (this.lblPinyin.FormattedText.Spans[0].ForegroundColor == Color.Transparent)
            {
                SetVisible();
            } else
            {
                SetInvisible();
            }
        }
        public void SetVisible()
        {
            this.lblPinyin.FormattedText.Spans[0].ForegroundColor = ToneColor;
            BackgroundColor = Color.Transparent;
        }
        public void SetInvisible()
        {
            this.lblPinyin.FormattedText.Spans[0].ForegroundColor = Color.Transparent;
            BackgroundColor = PinyinInvisibleBackgroundColor;
        }

        /// <summary>
        /// In Hide mode every cell is hidden, so no gray marker is drawn; in other modes gray marks
        /// a cell whose pinyin is hidden.
        /// </summary>
        private Color PinyinInvisibleBackgroundColor
        {
            get
            {
                if (Settings.ShowPinyin == ShowPinyinOptions.Hide)
                {
                    return Color.Transparent;
                } else
                {
                    return Settings.BackgroundGray;
                }
            }
        }
    }
}
