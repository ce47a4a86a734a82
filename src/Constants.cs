/*
 * Shared option sets: when pinyin is shown, purchasable modules, screen orientation and page
 * reading modes. The order of the members fixes their integer values, so reordering them changes
 * those values. Also the character sets that are trimmed from sentences and that are no words.
 */

namespace TorlaDex {
    public static class Constants {
        // White space and punctuation that cannot start a sentence
        public const string TRIM_CHARS = " \t\r\n\u3000，。、；：？！…）」』”’》〉】,.;:?!)";
    }

    public static class AnnotationConstants {
        // Punctuation and white space that are no words, Chinese and Latin
        public const string TOKEN_CHARS = "\r\n\t \u3000，。、；：？！……——·～（）「」『』“”‘’《》〈〉【】〔〕,.;:?!-~()[]{}<>\"'/";
    }

    public enum ShowPinyinOptions {
        UnkownChars,
        Always,
        Never,
        Hide
    }

    public enum Modules {
        None,
        Translations,
        Exercises,
        Flashcards,
        Links,
        FileReader,
        PremiumBundle,
        PremiumBundle_Sale,
        StrokeOrder,
        Monthly
    }

    public enum ScreenOrientation {
        Unknown,
        Portrait,
        Landscape
    }

    public enum PageModes {
        FullPage,
        Sentence,
        AutoPlay,
        Continue
    }
}
