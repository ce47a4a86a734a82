/*
 * Shows a brief message to the user, in a long or a short display length.
 */
namespace TorlaDex.UI {
    public interface IMessage {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
