/*
 * Shows one character of an annotated word as a centred, tone-coloured label inside a one-cell
 * Grid. The constructor looks the word up in Annotation.AnnSentences by sentence and word index,
 * takes the character at the given position, and wraps it in a single span. The label is aligned
 * so that neighbouring characters of a multi-character word sit close together. SetToneColor and
 * SetHighlighted restyle the span and the background later, and CleanUp drops the label and span.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.TextPageAndHelpers
{
	using System;
    using Model;
	using CustomControls;
	using System.Windows.Input;

	public class HanziFramedLabel : Grid
	{
		private Label lblHanzi = new Label();
		/// <summary>
		/// The only span in the label's FormattedText, so SetToneColor recolours the shown
		/// character by changing this span.
		/// </summary>
		private Span TextSpan { get; set; } = new Span { FontSize = Settings.HanziFontSize };

		public MiniDictEntry AnnWord { get; set; }
		public int PositionInWord { get; set; }

		public int SentenceIndex { get; private set; }
		public int WordIndex { get; private set; }
		public char HanziChar { get; }

		/// <summary>
		/// Releases the label and span and clears the grid definitions; any exception is logged
		/// instead of thrown.
		/// </summary>
		public void CleanUp()
		{
			try
			{
				this.lblHanzi.Text = "";
				this.lblHanzi.FormattedText = null;
				this.lblHanzi = null;
				this.TextSpan = null;
				this.RowDefinitions.Clear();
				this.ColumnDefinitions.Clear();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "CleanUp");
			}
		}

		public HanziFramedLabel(int sentenceIdx, int wordIdx, int posInWord, Action<HanziFramedLabel> onTapped)
		{
			this.AnnWord = Annotation.AnnSentences[sentenceIdx][wordIdx];
			this.PositionInWord = posInWord;
			this.SentenceIndex = sentenceIdx;
			this.WordIndex = wordIdx;
			this.HanziChar = this.AnnWord.GetKeyChar(posInWord);

			RowDefinitions.Add(new RowDefinition() { Height = PELMETRAGridLength.Star });
			ColumnDefinitions.Add(new ColumnDefinition() { Width = PELMETRAGridLength.Star });

			Children.Add(lblHanzi);
			lblHanzi.VerticalOptions = LayoutOptions.Center;
			lblHanzi.HorizontalOptions = LayoutOptions.Center;

			if (onTapped != null)
			{
				// The tap callback receives this label; when no callback is given, no recognizer
				// is added.
				GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => onTapped(this)) });
			}

			// GetTextAlignment reads AnnWord and PositionInWord, so they must be assigned before
			// this call.
			lblHanzi.HorizontalTextAlignment = this.GetTextAlignment();

			this.SizeChanged += this.HanziFramedLabel_SizeChanged;

			try
			{
				this.TextSpan.Text = this.HanziChar.ToString();

				this.SetToneColor();

				{
					FormattedString fmString = new FormattedString();
					fmString.Spans.Add(this.TextSpan);
					lblHanzi.FormattedText = fmString;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, ".ctor");
			}
		}

		public void SetToneColor()
		{
			var mde = this.AnnWord;

			// Tone colour applies only when both settings are on and the entry is a Hanzi entry;
			// otherwise the plain text colour is used.
			if (Settings.ToneColor && Settings.ToneColorHanzi && mde.IsHanziEntry)
			{
				this.TextSpan.ForegroundColor = Hanzi.GetToneColor(mde, PositionInWord, true);
			}
			else
			{
				this.TextSpan.ForegroundColor = Settings.TextColor;
			}
		}

		private void HanziFramedLabel_SizeChanged(Object sender, EventArgs e)
		{
			// The label is kept as wide as the grid so its text alignment has room to take effect.
			lblHanzi.WidthRequest = this.Width;
		}

		private TextAlignment GetTextAlignment()
		{
			// For a 3-character word, position 0 gets End, position 2 gets Start and position 1
			// gets Center; a one-character word always gets Center.
			if (this.PositionInWord == 0 && this.AnnWord.Key.Length > 1)
			{
				return TextAlignment.End;
			}
			else if (this.PositionInWord == this.AnnWord.Key.Length - 1 && this.AnnWord.Key.Length > 1)
			{
				return TextAlignment.Start;
			}
			return TextAlignment.Center;
		}

		public void SetHighlighted(bool highlighted)
		{
			// Words whose key is contained in TOKEN_CHARS never change background.
			if (!AnnotationConstants.TOKEN_CHARS.Contains(this.AnnWord.Key))
			{
				// The background change is run on the main thread, so callers may call this from
				// any thread.
				ThreadHelper.DoOnMainThread(() =>
				{
					if (highlighted)
					{
						BackgroundColor = Settings.BackgroundGray;
					}
					else
					{
						BackgroundColor = Settings.BackgroundColor;
					}
				});
			}
		}
	}
}
