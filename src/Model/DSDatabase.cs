/*
 * Opens SQLite dictionary databases as lazily created shared instances and downloads dictionary
 * text files into personal storage. Database opens the file named DictDB.db3, CurrDatabase opens
 * the file named by Settings.CurrDictDBFilename, and CurrDictDB returns the first when
 * Settings.CurrDict is Dicts.DD and the second otherwise. Both paths are resolved through the
 * IAssetsFileHelper dependency service, so it must be registered before first access.
 * DownloadDictTxt replaces the current dictionary's text files with fresh copies.
 */
using SQLite;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public class DSDatabase
    {
        #region Get Databases
        private static DSDatabase _database;
        public static DSDatabase Database
        {
            get
            {
                // Created on first access and reused afterwards; the constructor is private, so
                // these properties are the only way to get an instance.
                if (_database == null)
                {
                    IAssetsFileHelper fileHelper = DependencyService.Get<IAssetsFileHelper>();
                    string fullPath = fileHelper.GetDBFilePath("DictDB.db3");
                    _database = new DSDatabase(fullPath);
                }
                return _database;
            }
        }

        private static DSDatabase _currDatabase;
        public static DSDatabase CurrDatabase
        {
            get
            {
                // The file name is read from settings only on this first access; changing
                // Settings.CurrDictDBFilename later still returns the connection opened before.
                if (_currDatabase == null)
                {
                    IAssetsFileHelper fileHelper = DependencyService.Get<IAssetsFileHelper>();
                    string fullPath = fileHelper.GetDBFilePath(Settings.CurrDictDBFilename);
                    _currDatabase = new DSDatabase(fullPath);
                }
                return _currDatabase;
            }
        }

        public static DSDatabase CurrDictDB
        {
            get
            {
                if (Settings.CurrDict == Dicts.DD)
                    return Database;
                else
                    return CurrDatabase;
            }
        }

        #endregion

        #region Constructor
        private DSDatabase(string dbPath)
        {
            dbConn = new SQLiteAsyncConnection(dbPath);
        }
        #endregion

        

        public SQLiteAsyncConnection dbConn;
        /// <summary>
        /// Download dictionary file
        /// </summary>

        public static async Task DownloadDictTxt()
        {
            string pathDD = "";
            string pathCharsSimpl = "";
            string pathWordsSimpl = "";
            string pathCharsTrad = "";
            string pathWordsTrad = "";
            // Only HanDe and CF have download sources; for any other dictionary pathDD stays empty
            // and the method returns without touching any file.
            if (Settings.CurrDict == Dicts.HanDe)
            {
                pathDD = "https://downloads.example/HanDe.txt";
                pathCharsSimpl = "https://downloads.example/HanDeTonePinyinCharDict.txt";
                pathWordsSimpl = "https://downloads.example/HanDeTonePinyinWordDict.txt";
                pathCharsTrad = "https://downloads.example/HanDeTonePinyinCharDict.txt";
                pathWordsTrad = "https://downloads.example/HanDeTonePinyinWordDict.txt";
            }
            else if(Settings.CurrDict == Dicts.CF)
			{
                pathDD = "https://downloads.example/CF.txt";
                pathCharsSimpl = "https://downloads.example/CFTonePinyinCharDict.txt";
                pathWordsSimpl = "https://downloads.example/CFTonePinyinWordDict.txt";
                pathCharsTrad = "https://downloads.example/CFTonePinyinCharDict.txt";
                pathWordsTrad = "https://downloads.example/CFTonePinyinWordDict.txt";
            }

            if (pathDD != "")
            {
                // Contains no await, so all five downloads block the caller until they finish.
                // Each file is deleted and rewritten right after its own download, so if one
                // download throws, the files before it are already replaced and the later ones are
                // left as they were.
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                string dic = Encoding.UTF8.GetString(wc.DownloadData(pathDD));
                PersonalFileIO.DeleteIfExists(Settings.CurrDictDBFilename);
                PersonalFileIO.WriteFile(Settings.CurrDictDBFilename, dic);

                string diCharsSimpl = Encoding.UTF8.GetString(wc.DownloadData(pathCharsSimpl));
                PersonalFileIO.DeleteIfExists(Settings.CurrDictCharsSimplFilename);
                PersonalFileIO.WriteFile(Settings.CurrDictCharsSimplFilename, diCharsSimpl);

                string diWordsSimpl = Encoding.UTF8.GetString(wc.DownloadData(pathWordsSimpl));

                PersonalFileIO.DeleteIfExists(Settings.CurrDictWordsSimplFilename);
                PersonalFileIO.WriteFile(Settings.CurrDictWordsSimplFilename, diWordsSimpl);

                diCharsSimpl = Encoding.UTF8.GetString(wc.DownloadData(pathCharsTrad));
                PersonalFileIO.DeleteIfExists(Settings.CurrDictCharsTradFilename);
                PersonalFileIO.WriteFile(Settings.CurrDictCharsTradFilename, diCharsSimpl);

                diWordsSimpl = Encoding.UTF8.GetString(wc.DownloadData(pathWordsTrad));
                PersonalFileIO.DeleteIfExists(Settings.CurrDictWordsTradFilename);
                PersonalFileIO.WriteFile(Settings.CurrDictWordsTradFilename, diWordsSimpl);
                }
            }
        }
    }
}
