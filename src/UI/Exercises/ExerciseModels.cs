/*
 * Exercise settings: difficulty, session length, and which form a prompt starts from (characters,
 * pinyin, translation or everything).
 */

namespace TorlaDex.UI.Exercises {
    public enum ExerciseDifficulty {
        Easy,
        Medium,
        Hard
    }

    public enum SessionLength {
        Standard,
        Long
    }

    public enum FromType {
        FromChars,
        FromPinyin,
        FromTranslation,
        FromEverything
    }
}
