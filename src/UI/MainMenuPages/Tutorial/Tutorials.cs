/*
 * Names which tutorial to show; Undefined is the enum's default zero value.
 */
namespace TorlaDex.UI.MainMenuPages.Tutorial {
    public enum Tutorials {
        Undefined,
        All,
        Intro,
        Text,
        Flashcards,
        Exercises,
        Export
    }
}
