/*
 * Contract for platform file access: reading bundled assets as bytes, lines or text, placing the
 * database file in the database directory, and writing files to the downloads, documents or app
 * data folders.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TorlaDex {
    public interface IAssetsFileHelper {
        byte[] ReadBytes(string filename);
        string[] ReadLines(string filename);
        Task<string[]> ReadLinesAsync(string filename);
        string ReadText(string filename);
        string GetDBFilePath(string filename);
        bool CopyDBFromAssetsToDBDir(string filename);
        bool SaveDBToDBDir(byte[] bytes);
        string SaveTextFileToDownloads(string filename, string text);
        string CopyFileToDownloads(string sourceFullPath, string destFilename);
        string GetDocumentsPath();
        string GetAppDataFolder();
        bool CopyFromAssetsToAppDataFolder(string filename);
        bool FileExists(string filename);
    }
}
