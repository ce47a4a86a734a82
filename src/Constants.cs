/*
 * Shared option sets: when pinyin is shown, purchasable modules, screen orientation and page
 * reading modes. The order of the members fixes their integer values, so reordering them changes
 * those values.
 */

namespace TorlaDex {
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
