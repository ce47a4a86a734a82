/*
 * Minimal speech contract: speak a string and get back a bool.
 */
namespace TorlaDex {
    public interface ITextToSpeechSimple {
        bool Speak(string text);
    }
}
