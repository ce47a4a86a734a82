/*
 * Exposes the exercise preferences as static properties, each reading and writing one key in the
 * Settings store with a fallback default. Session length and the sentence interval depend on
 * Licensing.HasExercisesModule: without it the getters return fixed values, while the setters
 * still save. The exercise-type switches take their defaults from GetDefaultValue, which weighs
 * how many characters the user knows.
 */
using System;

namespace TorlaDex.UI.Exercises
{
    public static class ExerciseSettings
    {
        public static ExerciseDifficulty Difficulty { get => (ExerciseDifficulty)Settings.Load("Difficulty", 0); set => Settings.Save("Difficulty", (int)value); }
        /// <summary>
        /// Without the module the getter ignores the stored value and reports Standard, while the
        /// setter writes the key regardless.
        /// </summary>
        public static SessionLength SessionLen { get => Licensing.HasExercisesModule ? (SessionLength)Settings.Load("SessionLen", 0) : SessionLength.Standard; set => Settings.Save("SessionLen", (int)value); }
        public static int ExerciseIntervalSent { get => Licensing.HasExercisesModule ? Settings.Load("ExerciseIntervalSent", 10) : 10; set => Settings.Save("ExerciseIntervalSent", value); }
        public static int ExerciseIntervalPage { get => Settings.Load("ExerciseIntervalPage", 1); set => Settings.Save("ExerciseIntervalPage", value); }
        public static bool DoPromtForExercises { get => Settings.Load("DoPromtForExercises", true); set => Settings.Save("DoPromtForExercises", value); }
        public static bool DoMissingWordExercises { get => Settings.Load("DoMissingWordExercises", GetDefaultValue(false, false)); set => Settings.Save("DoMissingWordExercises", value); }
        public static bool DoAssembleSentenceExercises { get => Settings.Load("DoAssembleSentenceExercises", GetDefaultValue(false, false)); set => Settings.Save("DoAssembleSentenceExercises", value); }
        public static bool DoSentenceMatchingExercises { get => Settings.Load("DoSentenceMatchingExercises", GetDefaultValue(true, false)); set => Settings.Save("DoSentenceMatchingExercises", value); }
        /// <summary>
        /// Pinyin typing is the only switch passed as difficult, so its default is false for users
        /// with fewer than 300 known characters.
        /// </summary>
        public static bool DoPinyinTypingExercises { get => Settings.Load("DoPinyinTypingExercises", GetDefaultValue(false, true)); set => Settings.Save("DoPinyinTypingExercises", value); }
        public static bool DoHanziTypingExercises { get => Settings.Load("DoHanziTypingExercises", false); set => Settings.Save("DoHanziTypingExercises", value); }
        public static bool AlwaysShowPinyin { get => Settings.Load("AlwaysShowPinyin", false); set => Settings.Save("AlwaysShowPinyin", value); }

        /// <summary>
        /// Returns false only for a difficult exercise when KnownChars is shorter than 300,
        /// otherwise true; for example 120 known characters with isDifficult true gives false, and
        /// 500 gives true.
        /// </summary>
        private static bool GetDefaultValue(bool isEasy, bool isDifficult)
        {
            try
            {
                if (isDifficult && Settings.KnownChars.Length < 300)  //Difficult exercises are default disabled for all apart from the most experienced
                    return false;
                else
                    return true;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetDefaultValue");
                // If reading KnownChars throws, the error is logged and the easy flag decides the
                // default instead.
                return isEasy;
            }
        }
    }
}
