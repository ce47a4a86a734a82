/*
 * Holds the vocabulary display and filter preferences as static properties. Each getter reads the
 * shared Settings store under a key equal to the property name, with a default, and each setter
 * writes it back. Nothing is cached, so every read goes to the store.
 */
using TorlaDex.Model;
using TorlaDex.UI;
using System;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.VocabListAndHelpers
{
    [Serializable]
    public static class VocabSettings
    {
        public static bool HideUselessDictEntries { get { return Settings.Load("HideUselessDictEntries", true); } set { Settings.Save("HideUselessDictEntries", value); } }
        public static bool ShowDeclensionInfo { get { return Settings.Load("ShowDeclensionInfo", false); } set { Settings.Save("ShowDeclensionInfo", value); } }
        public static bool ShowWordType { get { return Settings.Load("ShowWordType", true); } set { Settings.Save("ShowWordType", value); } }
        public static bool GetDefinitionsFromGT { get { return Settings.Load("GetDefinitionsFromGT", true); } set { Settings.Save("GetDefinitionsFromGT", value); } }
        public static bool Highlight { get { return Settings.Load("Highlight", true); } set { Settings.Save("Highlight", value); } }

        /// <summary>
        /// MaxFreq defaults to 100, and unknown-frequency words are included by default.
        /// </summary>
        public static bool ByFreq { get { return Settings.Load("ByFreq", true); } set { Settings.Save("ByFreq", value); } }
        public static int MaxFreq { get { return Settings.Load("MaxFreq", 100); } set { Settings.Save("MaxFreq", value); } }
        public static bool IncludeUnknownFreq { get { return Settings.Load("IncludeUnknownFreq", true); } set { Settings.Save("IncludeUnknownFreq", value); } }
        /// <summary>
        /// The sort order is stored as an int. A missing key loads 0, which is cast to SortOrders.
        /// </summary>
        public static SortOrders SortOrder { get { return (SortOrders)Settings.Load("SortOrder", 0); } set { Settings.Save("SortOrder", (int)value); } }
    }
}
