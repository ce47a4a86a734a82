/*
 * Flashcard modes: text or review.
 */

namespace TorlaDex.UI.Flashcards {
    public enum FCMode {
        Text,
        Review
    }
}
