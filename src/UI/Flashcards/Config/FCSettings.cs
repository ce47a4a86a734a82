/*
 * Exposes the flashcard options as static properties that read and write a keyed settings store
 * through Settings.Load and Settings.Save. Each getter passes its key together with a fallback
 * default. Enum-valued options are stored as their int values and cast back on read. The nested
 * Text and Review classes keep the options for those modes under their own keys.
 */
namespace TorlaDex.UI.Flashcards.Config
{
	public static class FCSettings
	{
		public static int AddNewAfterNCorrectAnswers
		{
			get { return Settings.Load("AddNewAfterNCorrectAnswers", 4); }
			set { Settings.Save("AddNewAfterNCorrectAnswers", value); }
		}
		public static int SessionLength
		{
			get { return Settings.Load("SessionLength", 20); }
			set { Settings.Save("SessionLength", value); }
		}
		public static bool PlayAudio
		{
			get { return Settings.Load("PlayAudio", true); }
			set { Settings.Save("PlayAudio", value); }
		}
		public static int DifficultOptionsTreshold
		{
			// This value is derived rather than stored: it is one below KnownTreshold, so with the
			// default 4 it is 3, and it follows any change to KnownTreshold.
			get { return KnownTreshold - 1; }
		}
		public static int KnownTreshold
		{
			get { return Settings.Load("KnownTreshold", 4); }
			set { Settings.Save("KnownTreshold", value); }
		}
		public static bool AddNewNever
		{
			get { return Settings.Load("AddNewNever", false); }
			set { Settings.Save("AddNewNever", value); }
		}
		/// <summary>
		/// Stored as an int under "FCType", so renumbering these members would change what
		/// already-saved values mean.
		/// </summary>
		public enum FlashcardsType
		{
			MultipleChoice = 0,
			Test = 1,
			Study = 2
		}
		public static FCSettings.FlashcardsType FCType
		{
			get { return (FCSettings.FlashcardsType)Settings.Load("FCType", (int)FlashcardsType.MultipleChoice); }
			set { Settings.Save("FCType", (int)value); }
		}
		/// <summary>
		/// The numbers double as picker indexes: the settings views cast SelectedIndex straight to
		/// this enum, so 0 and 1 must match the order of their item lists.
		/// </summary>
		public enum ShowItemsMode
		{
			All = 0,
			StarredOnly = 1
		}
		public static class Text
		{
			public static FCSettings.ShowItemsMode ItemsToShow
			{
				get { return (FCSettings.ShowItemsMode)Settings.Load("TextItemsToShow", (int)ShowItemsMode.All); }
				set { Settings.Save("TextItemsToShow", (int)value); }
			}
			public static bool OnlyAddItemsUpToCurrPos
			{
				get { return Settings.Load("OnlyAddItemsUpToCurrPos", true); }
				set { Settings.Save("OnlyAddItemsUpToCurrPos", value); }
			}
			/// <summary>
			/// 0 means no HSK cutoff; 1 to 6 match the picker's "HSK Level" entries by index.
			/// </summary>
			public static int DontShowAboveHSK
			{
				get { return Settings.Load("DontShowAboveHSK", 0); }
				set { Settings.Save("DontShowAboveHSK", value); }
			}
			public static bool ShowHanzi
			{
				get { return Settings.Load("TextShowHanzi", false); }
				set { Settings.Save("TextShowHanzi", value); }
			}
		}
		public static class Review
		{
			public static bool ShowWordsSelectedAtSetup
			{
				get { return Settings.Load("ShowWordsSelectedAtSetup", false); }
				set { Settings.Save("ShowWordsSelectedAtSetup", value); }
			}
			public static int DontShowAtOrBelowHSK
			{
				get { return Settings.Load("DontShowAtOrBelowHSK", 0); }
				set { Settings.Save("DontShowAtOrBelowHSK", value); }
			}
			public static FCSettings.ShowItemsMode ItemsToShow
			{
				get { return (FCSettings.ShowItemsMode)Settings.Load("ReviewItemsToShow", (int)ShowItemsMode.All); }
				set { Settings.Save("ReviewItemsToShow", (int)value); }
			}
			public static bool ShowHanzi
			{
				get { return Settings.Load("ReviewShowHanzi", true); }
				set { Settings.Save("ReviewShowHanzi", value); }
			}
		}
		public static bool ShowRadicals
		{
			get { return false; }
			set { Settings.Save("ShowRadicals", value); }
		}
		public static bool ShowWords
		{
			get { return true; }
			set { Settings.Save("ShowWords", value); }
		}
	}
}
