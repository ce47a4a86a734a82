/*
 * Builds a scrollable page with one radio button per candidate text, labelled with at most its
 * first 50 characters, followed by a continue button and a hint. All the buttons share one change
 * handler that unchecks every other button, and a flag makes the events raised by that unchecking
 * return at once.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;

using Xamarin.Forms;
using TorlaDex.UI.CustomControls;
using Xamarin.Essentials;
using XLabs.Forms.Controls;


namespace TorlaDex.UI.MainPageAndHelpers
{
	public class EncodingsPage : PELMETRAContentPage
	{
		private bool _inCheckedChanged = false;
		private List<CustomRadioButton> radioButtons = new List<CustomRadioButton>();

		public EncodingsPage(List<string> variants) : base(false)
		{
			BackgroundColor = Settings.BackgroundColor;

			var layout = new StackLayout();

			layout.AddChild(new PELMETRALabel("We're not sure how this file is encoded. Which of these texts looks correct to you?"));

			foreach (var variant in variants)
			{
				// Math.Min keeps Substring in range: a 12-character variant shows in full, while a
				// 200-character one shows its first 50.
				var radioButton = new CustomRadioButton { Checked = false, Text = variant.Substring(0, Math.Min(50, variant.Length)), TextColor = Settings.TextColor };
				layout.AddChild(radioButton);

				radioButtons.Add(radioButton);

				radioButton.CheckedChanged += RadioButton_CheckedChanged;
			}


			layout.AddChild(new PELMETRAButton("Continue", Settings.DarkMode));
			layout.AddChild(new PELMETRALabel("If none of these looks correct please convert the file to UTF-8 encoding."));

			this.Content = new ScrollView
			{
				Content = layout
			};
		}

		void RadioButton_CheckedChanged(object sender, XLabs.EventArgs<bool> e)
		{
			if (this._inCheckedChanged) return;
			this._inCheckedChanged = true;
			foreach(var rb in this.radioButtons)
			{
				// The cast to object makes this a reference comparison, so only the sender keeps
				// its state.
				if((object)rb != sender)
				{
					rb.Checked = false;
				}
			}
			this._inCheckedChanged = false;
		}
	}
}
