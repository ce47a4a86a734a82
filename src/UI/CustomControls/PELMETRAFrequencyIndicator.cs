/*
 * A 20x30 swatch that shades from green to red with freq. A negative freq keeps the light gray
 * background.
 */
using TorlaDex.Model;
using System;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
	internal class PELMETRAFrequencyIndicator : AbsoluteLayout
	{
		public PELMETRAFrequencyIndicator(int freq)
		{
			HeightRequest = 30;
			WidthRequest = 20;
			BackgroundColor = Settings.BackgroundLightGray;
			if (freq >= 0)
			{
				// Squaring spreads the scale. For example, freq 50 gives 2500, so red is 0.25 and
				// green is 0.75.
				double db = Math.Pow(freq, 2);
				double green = 1 - (db / 10000);
				double red = db / 10000;
				BackgroundColor = new Color(red, green, 0);
			}
		}
	}
}
