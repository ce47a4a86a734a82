/*
 * Supplies the platform's IAudioPlayer instance to the shared code.
 */
namespace TorlaDex {
    public interface ITextToSpeechGetter {
        IAudioPlayer GetInstance();
    }
}
