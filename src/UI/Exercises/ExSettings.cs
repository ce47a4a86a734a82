/*
 * Exercise preferences stored as persistent key/value pairs through Settings.Load and
 * Settings.Save, each with a default. Enum values are stored as ints, so for example Easy is 0 and
 * Long is 2. Without the exercises module, SessionLen always reads Standard and
 * ExerciseIntervalSent always reads 10. Their setters still save, so a stored choice returns once
 * the module is present. Some defaults follow the language: declension exercises follow
 * LangHasDeclensions, and assembly exercises follow LangHasFixedWordOrder.
 */
using System;

namespace TorlaDex.UI.Exercises
{
	public enum ExerciseDifficulty
	{
		Easy,
		Medium,
		Hard
	}

	public enum SessionLength
	{
		Short,
		Standard,
		Long
	}

	public static class ExSettings
	{
		public static ExerciseDifficulty Difficulty { get => (ExerciseDifficulty)Settings.Load("Difficulty", 0); set => Settings.Save("Difficulty", (int)value); }
		public static SessionLength SessionLen { get => (!Licensing.HasExercisesModule ? SessionLength.Standard : (SessionLength)Settings.Load("SessionLen", 0)); set => Settings.Save("SessionLen", (int)value); }
		public static int SentFontSize { get => Settings.Load("SentFontSize", 25); set => Settings.Save("SentFontSize", value); }
		public static int ExerciseIntervalSent { get => (!Licensing.HasExercisesModule ? 10 : Settings.Load("ExerciseIntervalSent", 10)); set => Settings.Save("ExerciseIntervalSent", value); }
		public static int ExerciseIntervalPage { get => Settings.Load("ExerciseIntervalPage", 1); set => Settings.Save("ExerciseIntervalPage", value); }
		public static bool DoPromtForExercises { get => Settings.Load("DoPromtForExercises", true); set => Settings.Save("DoPromtForExercises", value); }
		public static bool DoMissingWordExercises { get => Settings.Load("DoMissingWordExercises", GetDefaultValue(true, false)); set => Settings.Save("DoMissingWordExercises", value); }
		public static bool DoWordDeclensionExercises { get => Settings.Load("DoWordDeclensionExercises", Settings.LangHasDeclensions); set => Settings.Save("DoWordDeclensionExercises", value); }
		public static bool DoAssembleSentenceExercises { get => Settings.Load("DoAssembleSentenceExercises", Settings.LangHasFixedWordOrder); set => Settings.Save("DoAssembleSentenceExercises", value); }
		public static bool DoSentenceMatchingExercises { get => Settings.Load("DoSentenceMatchingExercises", GetDefaultValue(true, false)); set => Settings.Save("DoSentenceMatchingExercises", value); }
		public static bool DoPinyinTypingExercises { get => Settings.Load("DoPinyinTypingExercises", GetDefaultValue(false, false)); set => Settings.Save("DoPinyinTypingExercises", value); }
		public static bool DoTypingFromAudioExercises { get => Settings.Load("DoTypingFromAudioExercises", false); set => Settings.Save("DoTypingFromAudioExercises", value); }
		public static bool DoTypingFromSentExercises { get => Settings.Load("DoTypingFromSentExercises", true); set => Settings.Save("DoTypingFromSentExercises", value); }
		public static int SentBlanksPercent { get => Settings.Load("SentBlanksPercent", 20); set => Settings.Save("SentBlanksPercent", value); }
		public static bool AlwaysShowPinyin { get => Settings.Load("AlwaysShowPinyin", false); set => Settings.Save("AlwaysShowPinyin", value); }

		/// <summary>
		/// The try block returns true, so the settings that use this method default to enabled.
		/// Logging and returning isEasy only happen if that block throws.
		/// </summary>
		private static bool GetDefaultValue(bool isEasy, bool isDifficult)
		{
			try
			{
				return true;
			}
			catch (Exception x)
			{
				Logger.LogException(x, Logger.LogType.Error, nameof(GetDefaultValue));
				return isEasy;
			}
		}
	}
}
