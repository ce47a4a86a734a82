/*
 * Provides labels that swap between a hint text and a revealed text when tapped. Subclasses set
 * the hint, content and font sizes for one sentence and then call Init, which installs the tap
 * toggle and sets the starting state. ShowText with neverHide true keeps the content visible
 * against later taps. ShowHideTranslation fetches its content asynchronously and shows a loading
 * text if it is asked to show before the fetch has returned.
 */
using System;

using TorlaDex.Model;
using TorlaDex.UI.CustomControls;

namespace TorlaDex.UI.Exercises
{
	public class ShowHideLabel : PELMETRALabel
	{
		public bool NeverHide { get; set; }
		public string TextHidden { get; set; }
		public string TextShown { get; set; }


		/// <summary>
		/// A value of -1 leaves the font size unchanged when showing or hiding.
		/// </summary>
		public double FontSizeShown { get; set; } = -1;
		public double FontSizeHidden { get; set; } = -1;


		protected ShowHideLabel () { }


		protected virtual void Init (bool isShown = false)
		{
			CentralHorizontalAlignment = true;
			this.SetTapRecognizer (() =>
			{
				// Anything other than the hint, including a loading text, counts as shown, so a
				// tap hides it.
				if (Text == TextHidden)
					ShowText ();
				else
					HideText ();
			});
			if (isShown)
				ShowText ();
			else
				HideText ();
		}


		public ShowHideLabel (string textHidden, string textShown, bool isShown = false)
		{
			CentralHorizontalAlignment = true;
			TextHidden = textHidden;
			TextShown = textShown;
			Init (isShown);
		}


		public virtual void ShowText (bool neverHide = false)
		{
			NeverHide = neverHide;
			Text = TextShown;
			if (FontSizeShown > 0)
				FontSize = FontSizeShown;
		}


		public void HideText ()
		{
			if (NeverHide)
				return;
			Text = TextHidden;
			if (FontSizeShown > 0)
				FontSize = FontSizeHidden;
		}
	}


	public class ShowHideHanzi : ShowHideLabel
	{
		public ShowHideHanzi (int sentIdx)
		{
			TextHidden = "Tap to show Characters";
			// The hint keeps the label's current font size.
			FontSizeHidden = FontSize;

			TextShown = Annotation.Sentences [ sentIdx ].RemoveNewLine ();
			FontSizeShown = Settings.HanziFontSize;
			Init ();
		}
	}


	public class ShowHidePinyin : ShowHideLabel
	{
		public ShowHidePinyin (int sentIdx)
		{
			TextHidden = "Tap to show Pinyin";
			FontSizeHidden = FontSize;

			TextShown = Annotation.GetPrettyPinyin (sentIdx).RemoveNewLine ();
			FontSizeShown = Settings.PinyinFontSize;
			// Starts revealed when AlwaysShowPinyin is set.
			Init (ExerciseSettings.AlwaysShowPinyin);
		}
	}


	public class ShowHideTranslation : ShowHideLabel
	{
		public int SentIdx { get; set; }

		public ShowHideTranslation (int sentIdx)
		{
			SentIdx = sentIdx;
			TextHidden = "Tap to show translation";

			Init ();
			// Starts fetching the translation shortly after construction; ShowText fetches it
			// itself if TextShown is still empty.
			Globals.StartDelayed (async () =>
			{
				TextShown = await Annotation.GetTranslation (SentIdx);
			}, 1);
		}

		public override async void ShowText (bool neverHide = false)
		{
			NeverHide = neverHide;

			if (string.IsNullOrEmpty (TextShown))
			{
				Text = "Loading...";
				TextShown = await Annotation.GetTranslation (SentIdx);
			}
			Text = TextShown;
			if (FontSizeShown > 0)
				FontSize = FontSizeShown;
		}
	}
}
