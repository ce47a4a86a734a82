/*
 * Vocab cell for the sentence page: a known or star tap passes GetKeyTrad, GetKeySimpl and
 * GetSentence to the matching static handler, shared by every such cell and skipped while unset.
 */
using System;

using Xamarin.Forms;

namespace TorlaDex.UI.VocabListAndHelpers
{
    public class CustomCellVocabSentencePage : CustomCellVocab
    {
        public static Action<string, string, string> OnKnown { get; set; }
        public static Action<string, string, string> OnStarred { get; set; }

        public CustomCellVocabSentencePage()
        {
            tgrKnown.Command = new Command(() => OnKnown?.Invoke(GetKeyTrad(), GetKeySimpl(), GetSentence()));
            tgrStarred.Command = new Command(() => OnStarred?.Invoke(GetKeyTrad(), GetKeySimpl(), GetSentence()));
        }
    }
}
