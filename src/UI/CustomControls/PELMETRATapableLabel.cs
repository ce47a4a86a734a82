/*
 * A label that keeps its trimmed text, annotated words and a tap callback taking an int and a
 * string.
 */
using TorlaDex.Model;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
	public class PELMETRATapableLabel : PELMETRALabel
	{
		private string _text;

		public System.Action<int, string> OnWordTapped { get; }

		/// <summary>
		/// Trim runs on every assignment, so assigning null throws.
		/// </summary>
		public string Text { get => _text; set => _text = value.Trim(); }

		public List<DictEntry> AnnWords { get; set; }

		/// <summary>
		/// This constructor leaves OnWordTapped null, and nothing can set it later.
		/// </summary>
		public PELMETRATapableLabel() : base()
		{ }

		public PELMETRATapableLabel(string text, List<DictEntry> annWords, System.Action<int, string> onWordTapped)
		{
			Text = text;
			AnnWords = annWords;
			OnWordTapped = onWordTapped;
		}
	}
}
