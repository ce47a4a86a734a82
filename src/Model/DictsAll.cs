/*
 * Lazily creates and caches one async SQLite connection each for a per-language dictionary
 * database and a user database. Both file paths come from the platform's IAssetsFileHelper
 * service.
 */
using Xamarin.Forms;

namespace TorlaDex.Model
{
	public class DBDict
	{
		private static DBDict _database;

		public static DBDict Database
		{
			get
			{
				if (_database == null)
				{
					// The language code is read only on first access, so a later change to
					// Settings.LanguageISO3 keeps the old connection.
					string dbFile = "DBDict_" + Settings.LanguageISO3 + ".db3";
					_database = new DBDict(DependencyService.Get<IAssetsFileHelper>().GetDBFilePath(dbFile));
				}
				return _database;
			}
		}

		public SQLite.SQLiteAsyncConnection dbConn;

		private DBDict(string dbPath)
		{
			dbConn = new SQLite.SQLiteAsyncConnection(dbPath, true);
		}
	}

	public class DBUser
	{
		private static DBUser _database;

		public static DBUser Database
		{
			get
			{
				if (_database == null)
					_database = new DBUser(DependencyService.Get<IAssetsFileHelper>().GetDBFilePath("DBUser.db3"));
				return _database;
			}
		}

		public SQLite.SQLiteAsyncConnection dbConn;

		private DBUser(string dbPath)
		{
			dbConn = new SQLite.SQLiteAsyncConnection(dbPath, true);
		}
	}
}
