/*
 * Which area of the app a piece of feedback is about.
 */


namespace TorlaDex.UI.TextPageAndHelpers {
    public enum FeedbackType {
        Text,
        Flashcards,
        Exercises
    }
}
