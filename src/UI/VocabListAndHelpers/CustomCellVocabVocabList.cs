/*
 * Vocab cell for the vocab list that sends known and star taps to static handlers shared by every
 * such cell, doing nothing while a handler is unset.
 */
using System;

using Xamarin.Forms;

namespace TorlaDex.UI.VocabListAndHelpers
{
    public class CustomCellVocabVocabList : CustomCellVocab
    {
        public static Action<string, string, string> OnKnown { get; set; }
        public static Action<string, string, string> OnStarred { get; set; }

        public CustomCellVocabVocabList()
        {
            //Custom code for the cell
            tgrKnown.Command = new Command(() => OnKnown?.Invoke(GetKeyTrad(), GetKeySimpl(), GetSentence()));
            // The star tap also calls ForceUpdateSize after the handler, so the cell's size is
            // recomputed.
            tgrStarred.Command = new Command(() => { OnStarred?.Invoke(GetKeyTrad(), GetKeySimpl(), GetSentence()); ForceUpdateSize(); });
        }
    }
}
