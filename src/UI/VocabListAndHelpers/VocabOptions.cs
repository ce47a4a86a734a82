/*
 * Holds serializable filter and sort choices for a vocabulary list.
 */
using System;
using TorlaDex.UI.VocabListAndHelpers;
using Xamarin.Forms;

namespace TorlaDex.UI.VocabListAndHelpers
{
    [Serializable()]
    public class VocabOptions
    {
        public bool ByFreq { get; set; }
        public int MaxFreq { get; set; }
        public bool IncludeUnknownFreq { get; set; }
        public bool IncludeNotInHSK { get; set; }
        public bool ByHSK { get; set; }

        public int MinHSK { get; set; }
        public SortOrder SortOrder { get; set; }
        public bool IncludeUnknownChars { get; set; }

        /// <summary>
        /// The defaults filter by frequency up to 90, leave HSK filtering off with MinHSK 1,
        /// include unknown-frequency and unknown-character entries, leave IncludeNotInHSK false,
        /// and sort by text.
        /// </summary>
        public static VocabOptions GetDefault()
        {
            return new VocabOptions() { ByFreq = true, MaxFreq = 90, IncludeUnknownChars = true, IncludeUnknownFreq = true, ByHSK = false, MinHSK=1, SortOrder = SortOrder.Text };
        }
    }
}
