/*
 * Stores texts with their DSTextType as rows of a local SQLite table keyed by a Guid, through one
 * shared async connection to "SavedTexts.db3". Static methods read rows, and instance methods save
 * or delete the current instance. Reads and Save create the table before using it. Errors are
 * logged and become null or a no-op instead of propagating, except in DeleteAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using SQLite;

namespace TorlaDex.Model
{
    public class TextInDB
    {
        #region Fields
        /// <summary>
        /// Created on the first DBConn access and reused by every later call.
        /// </summary>
        private static SQLiteAsyncConnection _dbConn;

        [PrimaryKey] [NotNull] public Guid ID { get; set; }
        public string Text { get; set; }
        public DSTextType TType { get; set; }
        #endregion

        #region Constructors
        public TextInDB()
            : base()
        {
        }

        public TextInDB(Guid id)
            : this()
        {
            ID = id;
        }

        public TextInDB(Guid id, string text, DSTextType ttype)
            : this(id)
        {
            Text = text;
            TType = ttype;
        }
        #endregion

        #region Properties Accessors
        public static SQLiteAsyncConnection DBConn
        {
            get
            {
                if (_dbConn == null)
                {
                    _dbConn = new SQLiteAsyncConnection(DependencyService.Get<IAssetsFileHelper>().GetDBFilePath("SavedTexts.db3"), storeDateTimeAsTicks: true);
                }
                return _dbConn;
            }
        }
        #endregion

        #region Members
        public static async Task<TextInDB> GetFromID(Guid id)
        {
            try
            {
                await DBConn.CreateTableAsync<TextInDB>();

                // Loads every row and filters in memory, so the cost grows with the table. It
                // returns null when no row has the ID.
                return (await DBConn.Table<TextInDB>().Where(n => true).ToListAsync()).FirstOrDefault(n => n.ID == id);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetFromID");
            }
            return null;
        }

        public static async Task<List<TextInDB>> GetList()
        {
            try
            {
                await DBConn.CreateTableAsync<TextInDB>();

                return await DBConn.Table<TextInDB>().ToListAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetList");
            }
            // Returns null on failure, not an empty list, which is why DeleteAll substitutes an
            // empty list.
            return null;
        }

        public async Task Save()
        {
            try
            {
                // A new instance gets its ID here, so InsertOrReplaceAsync, which matches on the
                // primary key, inserts a row. An existing ID replaces that row's Text and TType.
                if (this.ID == Guid.Empty)
                {
                    this.ID = Guid.NewGuid();
                }

                await DBConn.CreateTableAsync<TextInDB>();

                await DBConn.InsertOrReplaceAsync(this);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "Save");
            }
        }

        public async Task Delete()
        {
            try
            {
                // The table is not created first, so deleting before any table exists fails and
                // the error is only logged.
                await DBConn.DeleteAsync(this);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "Delete");
            }
        }

        public static async Task DeleteAll()
        {
            // Deletes one row at a time with no catch, so a failing delete stops the loop and the
            // exception reaches the caller.
            foreach (TextInDB tin in await GetList() ?? new List<TextInDB>())
            {
                await DBConn.DeleteAsync(tin);
            }
        }
        #endregion
    }
}
