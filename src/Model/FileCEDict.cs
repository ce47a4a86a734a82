/*
 * Loads dictionary text lines into an in-memory map keyed by the word between the first two §
 * marks, then rebuilds the SQLite dictionary tables from that map. The text comes from a
 * downloaded file, a string or the bundled CEDict.txt asset. CreateSQLiteDB resolves each key to
 * DictEntry objects, with user entries in Globals.MiniDict taking precedence, and inserts them
 * into four tables split by key length. The map must be filled before CreateSQLiteDB runs, and the
 * public creators do both steps in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    public class FileCEDict
    {
        /// <summary>
        /// Maps each key to its whole raw line; a line may hold several entries joined by €, which
        /// GetEntry splits apart.
        /// </summary>
        private Dictionary<string, string> d = new Dictionary<string, string>();
        
        public FileCEDict()
        {
            
        }

        /// <summary>
        /// A line is skipped when its first § is at index 0 or it has no §. A repeated key makes
        /// Add throw, and the empty catch drops that line, so the first line for a key wins. For
        /// "x§ab§rest" the key is "ab".
        /// </summary>
        public void ReadCCCeDictFromString(string dict)
        {
            var lines = dict.Replace("\r\n", "\n").Split('\n');
            

            foreach (var l in lines)
            {
                try
                {
                    if (l.IndexOf("§") > 0)
                    {
                        var s = l.Substring(l.IndexOf("§") + 1);
                        var key = s.Substring(0, s.IndexOf("§"));
                        d.Add(key, l);
                    }
                    
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Parses the same way as ReadCCCeDictFromString but without its guard: a line with fewer
        /// than two § marks, or a repeated key, throws out of the loop and leaves only the earlier
        /// lines in the map.
        /// </summary>
        public async Task ReadCCCeDictAsync()
        {
            var assets = DependencyService.Get<IAssetsFileHelper>();

            var lines = await assets.ReadLinesAsync("CEDict.txt");

            foreach (var l in lines)
            {
                var s = l.Substring(l.IndexOf("§") + 1);
                var key = s.Substring(0, s.IndexOf("§"));
                d.Add(key, l);
            }
        }

        /// <summary>
        /// Synchronous twin of ReadCCCeDictAsync, with the same parsing and the same throwing on
        /// short lines or repeated keys.
        /// </summary>
        public void ReadCCCeDict()
        {
            var assets = DependencyService.Get<IAssetsFileHelper>();

            var lines = assets.ReadLines("CEDict.txt");


            foreach (var l in lines)
            {
                var s = l.Substring(l.IndexOf("§") + 1);
                var key = s.Substring(0, s.IndexOf("§"));
                d.Add(key, l);
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when the global MiniDict exists and
        /// has a user entry for the key, or when the map has the key.
        /// </summary>
        private bool ContainsEntry(string key)
        {
            return Globals.MiniDict != null && Globals.MiniDict.UserDictContainsEntry(key) || d.ContainsKey(key);
        }

        /// <summary>
        /// Looks in this order: a user entry from Globals.MiniDict; then the map's line, split on €
        /// into one DictEntry per part; then a placeholder whose definition is "Error", which is
        /// registered as a user entry when MiniDict exists.
        /// </summary>
        private DictEntry[] GetEntry(string key)
        {
            if (Globals.MiniDict != null && Globals.MiniDict.UserDictContainsEntry(key))
                return new DictEntry[] { Globals.MiniDict.GetUserDictEntry(key) };

            if (ContainsEntry(key))
            {
                var lines = d[key].Split('€');
                var entries = new DictEntry[lines.Length];
                for (var i = 0; i < lines.Length; i++)
                    entries[i] = new DictEntry(lines[i]);
                return entries;
            }

            if (Globals.MiniDict != null)
                return new DictEntry[] { Globals.MiniDict.AddUserEntry(key, "Error") };

            var de = MiniDictEntry.CreateNonHanziEntry(key);
            de.Definition = "Error";
            return new DictEntry[]{de};
        }


        /// <summary>
        /// Probes the database by fetching one fixed character; true only if that lookup returns at
        /// least one row, false on zero rows or any exception.
        /// </summary>
        public static async Task<bool> DBFullyCreated()
        {
            try
            {
            var e = new MiniDictEntry("龶");
                    var fromDB = await e.GetEntriesFromDB(true, false);
                    if (fromDB.Count > 0)
                        return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// The text is downloaded, read from Settings.CurrDictDBFilename into the map, then turned
        /// into tables in DSDatabase.CurrDatabase. Any exception is logged, shown to the user in an
        /// alert and reported as false.
        /// </summary>
        public async Task<bool> DownloadDictAndCreateSQLiteDB(UI.CustomControls.PELMETRAContentPage p)
        {
            try
            {
                var name = Settings.CurrDict.ToString();

                await DSDatabase.DownloadDictTxt();
                p.BusyIndicator.Show("Installing...");
                string s = PersonalFileIO.ReadFile(Settings.CurrDictDBFilename);
                ReadCCCeDictFromString(s);
                return await CreateSQLiteDB(DSDatabase.CurrDatabase);
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "DownloadDictAndCreateSQLiteDB");
                await p.DisplayAlert("Error", "Sorry, something went wrong.\r\n If this happens repeatedly please restart the app.\r\nIf that doesn't help please delete and re-install or contact us at support@readerapp.example.", "OK");
                return false;
            }
        }

        /// <summary>
        /// Builds from the bundled CEDict.txt asset into DSDatabase.CurrDictDB; exceptions from
        /// reading the asset are not caught here.
        /// </summary>
        public async Task<bool> CreateSQLiteDBCCCE()
        {
            ReadCCCeDict();
            return await CreateSQLiteDB(DSDatabase.CurrDictDB);
        }

        private async Task<bool> CreateSQLiteDB(DSDatabase db)
        {
            // Saved so the finally block can restore the user's choice whatever happens.
            var tradOrig = Settings.Traditional;
            Settings.Traditional = true;  //always create dict based on traditional, we can filter it later in the search

            // Created after Traditional is forced on, so MiniDictionary loads its traditional word
            // lists; GetEntry below consults this instance.
            Globals.MiniDict = new MiniDictionary(); //re-initialise using just-created dictionary
            
            try
            {
                // Each table is dropped and recreated, so rows from an earlier build are gone
                // before inserting.
                await db.dbConn.DropTableAsync<DictEntry>();
                await db.dbConn.CreateTableAsync<DictEntry>();

                await db.dbConn.DropTableAsync<DictEntryLen1>();
                await db.dbConn.CreateTableAsync<DictEntryLen1>();

                await db.dbConn.DropTableAsync<DictEntryLen2>();
                await db.dbConn.CreateTableAsync<DictEntryLen2>();

                await db.dbConn.DropTableAsync<DictEntryLen2>();
                await db.dbConn.CreateTableAsync<DictEntryLen2>();

                await db.dbConn.DropTableAsync<DictEntryLen3>();
                await db.dbConn.CreateTableAsync<DictEntryLen3>();

                await db.dbConn.DropTableAsync<DictEntryLen4Plus>();
                await db.dbConn.CreateTableAsync<DictEntryLen4Plus>();

                var l1 = new List<DictEntryLen1>();
                var l2 = new List<DictEntryLen2>();
                var l3 = new List<DictEntryLen3>();
                var l4plus = new List<DictEntryLen4Plus>();

                // Each key yields one or more entries, put into buckets by key length: 1, 2, 3, or
                // 4 and over. An exception for one key is logged and the loop moves on.
                foreach (var k in d)
                {
                    if (k.Key != null)
                    {
                        try
                        {
                            var entries = GetEntry(k.Key);
                            foreach (var de in entries)
                            {
                                if (de.Key == "行政命令") Globals.DoNothing();
                                if (de.Key.Length == 1) l1.Add(new DictEntryLen1(de));
                                else if (de.Key.Length == 2) l2.Add(new DictEntryLen2(de));
                                else if (de.Key.Length == 3) l3.Add(new DictEntryLen3(de));
                                else if (de.Key.Length >= 4) l4plus.Add(new DictEntryLen4Plus(de));
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogException(e, Logger.LogType.Error, "CreateSQLiteDB");
                        }
                    }
                    else Logger.LogMessage("des is oasch");
                }

                // Frequency -1 is treated as 999999, so two-character words with no known
                // frequency go last; frequencies 5, -1, 2 insert as 2, 5, -1.
                l2 = l2.OrderBy(n => n.Freq == -1 ? 999999 : n.Freq).ToList();

                // The true argument runs each batch inside one transaction.
                await db.dbConn.InsertAllAsync(l1, true);
                await db.dbConn.InsertAllAsync(l2, true);
                await db.dbConn.InsertAllAsync(l3, true);
                await db.dbConn.InsertAllAsync(l4plus, true);

                // Both flags are set only when every insert has completed.
                Settings.DictInstalled = true;
                Settings.DBInitialized = true;
            }
            catch (Exception e)
            {
                Logger.LogException(e, Logger.LogType.Error, "CreateSQLiteDB");
                return false;
            }
            finally
            {
                // If simplified was selected, MiniDict is rebuilt once more so it loads the
                // simplified lists; with traditional, the instance built at the start is kept.
                Settings.Traditional = tradOrig;
                if (!Settings.Traditional)
                    Globals.MiniDict = new MiniDictionary(); //re-initialise using just-created dictionary
            }

            return true;
        }

        /// <summary>
        /// Returns the first MiniDictEntry row of DSDatabase.Database, or null when the table is
        /// empty or the query throws.
        /// </summary>
        public async Task<MiniDictEntry> CheckSQLiteDB()
        {
            try
            {
                return await DSDatabase.Database.dbConn.Table<MiniDictEntry>().FirstOrDefaultAsync();
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
