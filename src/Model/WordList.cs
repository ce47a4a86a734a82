/*
 * The user's word lists, each kept in its own table of the app's database (DSDatabase.Database):
 * known words, starred words, starred sentences and blocked words. An entry is found by its Key
 * (the traditional form) or by its KeySimpl (the simplified form). The keys are also held in
 * memory, loaded by InitKeyList and kept in step by Insert and Delete, so that IsInListSync can
 * answer without the database.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorlaDex.Model
{
    public class WordList<T> where T : AWord, new()
    {
        // Key -> KeySimpl of every entry in the list
        private readonly Dictionary<string, string> _keys = new Dictionary<string, string>();
        private bool _tableCreated;

        private SQLiteAsyncConnection DBConn
        {
            get { return DSDatabase.Database.dbConn; }
        }

        public List<string> KeyList
        {
            get
            {
                lock (_keys)
                    return _keys.Keys.ToList();
            }
        }

        private async Task CreateTable()
        {
            if (!_tableCreated)
            {
                await DBConn.CreateTableAsync<T>();
                _tableCreated = true;
            }
        }

        public async Task InitKeyList()
        {
            List<T> list = await LoadList();
            lock (_keys)
            {
                _keys.Clear();
                foreach (T item in list)
                    _keys[item.Key] = item.KeySimpl;
            }
        }

        public async Task<List<T>> LoadList()
        {
            await CreateTable();
            return await DBConn.Table<T>().ToListAsync();
        }

        /// <summary>
        /// Inserts the item or replaces the entry with the same Key.
        /// </summary>
        public async Task Insert(T item)
        {
            await CreateTable();
            await DBConn.InsertOrReplaceAsync(item);
            lock (_keys)
                _keys[item.Key] = item.KeySimpl;
        }

        public async Task<bool> IsInListAsync(string key)
        {
            return await GetIfInList(key) != null;
        }

        public bool IsInListSync(string key)
        {
            key = key.RemoveNewLine();
            lock (_keys)
                return _keys.ContainsKey(key) || _keys.ContainsValue(key);
        }

        /// <summary>
        /// Returns the entry whose Key or KeySimpl is the key, or null. Line breaks in the key are
        /// dropped, as AWord drops them from the keys it stores (a sentence of a text ends with one).
        /// </summary>
        public async Task<T> GetIfInList(string key)
        {
            key = key.RemoveNewLine();
            await CreateTable();
            return await DBConn.Table<T>().Where(n => n.Key == key || n.KeySimpl == key).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Deletes the entries whose Key or KeySimpl is the key.
        /// </summary>
        public async Task Delete(string key)
        {
            await CreateTable();
            await DBConn.Table<T>().DeleteAsync(n => n.Key == key || n.KeySimpl == key);
            RemoveKeys(k => k.Key == key || k.Value == key);
        }

        public async Task Delete(char key)
        {
            await Delete(key.ToString());
        }

        /// <summary>
        /// Deletes the entry stored under either form of the word.
        /// </summary>
        public async Task Delete(string keyTrad, string keySimpl)
        {
            await CreateTable();
            await DBConn.Table<T>().DeleteAsync(n => n.Key == keyTrad || n.Key == keySimpl || n.KeySimpl == keySimpl);
            RemoveKeys(k => k.Key == keyTrad || k.Key == keySimpl || k.Value == keySimpl);
        }

        public async Task Delete(T item)
        {
            await CreateTable();
            await DBConn.DeleteAsync(item);
            RemoveKeys(k => k.Key == item.Key);
        }

        public async Task DeleteAll()
        {
            await CreateTable();
            await DBConn.DeleteAllAsync<T>();
            lock (_keys)
                _keys.Clear();
        }

        /// <summary>
        /// Deletes the single-character entries; the known characters in memory (Settings.KnownChars) follow.
        /// </summary>
        public async Task DeleteAllChars()
        {
            foreach (T item in (await LoadList()).Where(n => n.Key.Length == 1))
                await DBConn.DeleteAsync(item);
            RemoveKeys(k => k.Key.Length == 1);
            Settings.ReadKnownChars();
        }

        private void RemoveKeys(System.Func<KeyValuePair<string, string>, bool> match)
        {
            lock (_keys)
            {
                foreach (string key in _keys.Where(match).Select(k => k.Key).ToList())
                    _keys.Remove(key);
            }
        }
    }

    public class KnownWordsList : WordList<KnownWord>
    {
        private static KnownWordsList _defInst = new KnownWordsList();
        public static KnownWordsList DefInst { get { return _defInst; } }
    }

    public class StarredWordsList : WordList<StarredWord>
    {
        private static StarredWordsList _defInst = new StarredWordsList();
        public static StarredWordsList DefInst { get { return _defInst; } }
    }

    public class StarredSentsList : WordList<StarredSent>
    {
        private static StarredSentsList _defInst = new StarredSentsList();
        public static StarredSentsList DefInst { get { return _defInst; } }
    }

    public class BlockedWordsList : WordList<BlockedWord>
    {
        private static BlockedWordsList _defInst = new BlockedWordsList();
        public static BlockedWordsList DefInst { get { return _defInst; } }
    }
}
