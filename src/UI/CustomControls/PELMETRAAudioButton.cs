/*
 * A 32x32 speaker icon, white in dark mode and dark otherwise. With text, a tap plays that text
 * through Audio.PlayText. The parent is passed with an "as" cast, so a page that is not a
 * PELMETRAContentPage arrives as null.
 */
using System;
using TorlaDex.Model;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
	public class PELMETRAAudioButton : Image
	{
		public PELMETRAAudioButton()
		{
			BackgroundColor = Color.Transparent;
			WidthRequest = 32;
			HeightRequest = 32;
			VerticalOptions = LayoutOptions.Center;
			Margin = new Thickness(0, 3, 0, 0);
			if (Settings.DarkMode)
				Source = "audio_white.png";
			else
				Source = "audio_dark.png";
		}

		public PELMETRAAudioButton(string text, ContentPage parent) : this()
		{
			this.SetTapRecognizer(async () =>
			{
				await Audio.PlayText(text, parent as PELMETRAContentPage);
			});
		}

		/// <summary>
		/// Copies the label's Text once here, so later edits to the label are not played.
		/// </summary>
		public PELMETRAAudioButton(Label lblSource, ContentPage parent) : this(lblSource.Text, parent)
		{ }
	}
}
