/*
 * Renders a tappable label on Android by turning its text into a SpannableString where each
 * annotated word gets a ClickableSpan. OnElementChanged matches the label's annotated words in
 * order against the trimmed text, colors each span by starred or unknown status, and routes taps
 * to the label's OnWordTapped with the word's index and key.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using TorlaDex.Droid;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.VocabListAndHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(PELMETRATapableLabel), typeof(TorlaDex.Droid.PELMETRATapableLabelRendererDroid))]
namespace TorlaDex.Droid
{
    public class PELMETRATapableLabelRendererDroid : LabelRenderer
    {
        /// <summary>
        /// Carries one annotated word's index and key so a tap can report which word was hit;
        /// Starred and Unknown only choose its color.
        /// </summary>
        public class MyClickableSpan : ClickableSpan
        {
            public string Word;
            public Action Click;
            private int WordIdx;
            public bool Unknown
            {
                get;
                set;
            }
            public bool Starred
            {
                get;
                set;
            }
            public Action<int, string> OnWordTapped
            {
                get;
            }
            public MyClickableSpan(int wordIdx, string word, Action<int, string> onWordTapped)
            {
                Word = word;
                WordIdx = wordIdx;
                OnWordTapped = onWordTapped;
            }

            /// <summary>
            /// Passes the index into the label's annotated words, not a character offset.
            /// </summary>
            public override void OnClick(View widget)
            {
                this.OnWordTapped((this.WordIdx), this.Word);
            }

            /// <summary>
            /// Starred wins over Unknown when both are set, and neither gives the plain text color.
            /// Underline is turned off so spans look like ordinary text.
            /// </summary>
            public override void UpdateDrawState(TextPaint ds)
            {
                if (Starred)
                {
                    ds.Color = (Settings.DarkMode ? new Color(255, 99, 78) : Color.DarkRed);
                }
                else if (Unknown)
                {
                    ds.Color = (Settings.DarkMode ? Color.LightBlue : Color.DarkBlue);
                }
                else
                {
                    ds.Color = (Settings.DarkMode ? Color.White : Color.Black);
                }
                ds.UnderlineText = false;
            }
        }

        private List<MyClickableSpan> Spans = new List<MyClickableSpan>();
        public PELMETRATapableLabelRendererDroid(Android.Content.Context c) : base(c)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (this.Control != null)
            {
                int x = 0;
                try
                {
                    PELMETRATapableLabel label = this.Element as PELMETRATapableLabel;

                    // Spans from an earlier element are dropped so the list holds only the spans
                    // built here.
                    Spans.Clear();

                    String text = label.Text.Trim();
                    SpannableString ss = new SpannableString(text);// Span to set text color and some styling
                    var wordId = 0;
                    // Every prefix length up to the full text is checked, so a word ending at the
                    // last character is still found. Words are matched strictly in order: wordId
                    // advances only on a match, so a word never found stops all later spans.
                    // Example: text "Hi, you" with words Hi and you matches Hi at x=2 and you at
                    // x=7.
                    for (x = 0; x <= text.Length; x++)
                    {
                        if (wordId >= label.AnnWords.Count)
                        {
                            break;
                        }
                        // Surrounding punctuation is stripped so a key such as "you?" still
                        // matches the text.
                        string word = label.AnnWords[wordId].KeyWithPM.Trim(".,;:\"'´?!*".ToCharArray());

                        if (text.Substring(0, x).EndsWith(word))
                        {
                            // The match counts only at the start of the text or after a
                            // non-letter; for "you" at x=7 the checked character is text[3], a
                            // space, giving the span 4..7.
                            if (x - word.Length - 1 >= 0 && !Char.IsLetter(text[x - word.Length - 1]) || x - word.Length == 0)
                            {
                                // The span reports the unstripped Key, while matching used the
                                // stripped KeyWithPM.
                                MyClickableSpan clickableSpan = new MyClickableSpan(wordId, label.AnnWords[wordId].Key, label.OnWordTapped);
                                // Colors apply only while highlighting is on; otherwise the span
                                // is tappable but plain.
                                if (label.AnnWords[wordId].IsStarred() && VocabSettings.Highlight)
                                {
                                    clickableSpan.Starred = true;
                                }
                                else if (!label.AnnWords[wordId].IsKnown() && VocabSettings.Highlight)
                                {
                                    clickableSpan.Unknown = true;
                                }
                                int end = x;
                                ss.SetSpan(clickableSpan, x - word.Length, end, SpanTypes.ExclusiveExclusive);

                                Spans.Add(clickableSpan);
                                wordId++;
                            }
                        }
                    }

                    this.Control.SetTextColor(Settings.DarkMode ? Color.White : Color.Black);
                    this.Control.TextFormatted = ss;
                    // Without this movement method the TextView does not pass taps to the
                    // clickable spans.
                    this.Control.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

                    // A failure setting line breaking or hyphenation is ignored, so the formatted
                    // text set above stays in place.
                    try
                    {
                        this.Control.BreakStrategy = global::Android.Text.BreakStrategy.HighQuality;
                        this.Control.HyphenationFrequency = global::Android.Text.HyphenationFrequency.Normal;
                    }
                    catch (Exception ee)
                    {
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a null label or AnnWords, is logged rather than
                    // thrown.
                    Logger.Log(ex, Logger.LogType.Error, "OnElementChanged");
                }
            }
        }
    }
}
