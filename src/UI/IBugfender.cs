/*
 * Logging contract for messages, warnings, errors and titled issues, plus reading the session log.
 */


namespace TorlaDex.UI {
    public interface IBugfender {
        string GetSessionLog();
        void LogWarning(string msg);
        void LogMessage(string msg);
        void LogError(string msg);
        void LogIssue(string title, string msg);
    }
}
