/*
 * Vocab cell for the starred list whose star tap passes GetKeyTrad, GetKeySimpl and GetSentence to
 * the static OnStarred, shared by every such cell.
 */
using System;

using Xamarin.Forms;

namespace TorlaDex.UI.VocabListAndHelpers
{
    public class CustomCellStarredList : CustomCellVocab
    {
        public static Action<string, string, string> OnStarred { get; set; }

        public CustomCellStarredList()
        {
            tgrStarred.Command = new Command(() => OnStarred?.Invoke(GetKeyTrad(), GetKeySimpl(), GetSentence()));

            //Move column to left
            g.Children.Remove(vKnown);
            // Removed and re-added so the star sits at column 0, row 0.
            g.Children.Remove(vStar);
            vStar.Margin = new Thickness(4, 0, 0, 0);
            g.Children.Add(vStar, 0, 0);
        }
    }
}
