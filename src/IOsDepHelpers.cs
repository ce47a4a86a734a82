/*
 * Platform-dependent operations the shared code calls: closing the app, keeping the screen awake,
 * checking animations, opening settings, and exporting files.
 */
using TorlaDex.Model;


namespace TorlaDex {
    public interface IOsDepHelpers {
        void CloseApp();
        void SetKeepAwake(bool value);
        void InstallKeyboard();
        bool AreAnimationsEnabled();
        string GetPackageName();
        void OpenSettings();
        string[] GetValidFileType();
        System.Threading.Tasks.Task<bool> ExportFile(string fileContent);
        string GetExternalFilesDir();
    }
}
