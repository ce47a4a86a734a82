/*
 * Flashcard modes: text or review.
 */
using TorlaDex.Helpers;

namespace TorlaDex.UI.Flashcards {
    public enum FCMode {
        Text,
        Review
    }
}
