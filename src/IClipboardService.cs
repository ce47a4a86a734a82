/*
 * Reads the system clipboard and writes text to it as plain strings.
 */
namespace TorlaDex {
    public interface IClipboardService {
        string GetClipboard();
        void SetClipboard(string text);
    }
}
