/*
 * Stores configured feed sources in the SavedTexts.db3 SQLite file through one lazily created
 * static connection. Save gives a new record an ID and upserts it. GetList reads all rows sorted
 * by Title descending. Both create the table first, so they work on a fresh database.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
	[Serializable]
	public class FeedInfo
	{
		public string URL { get; set; }
		public string LinkURL { get; set; }

		public string Title { get; set; }
		public string TagToRead { get; set; }
		public bool ReadTextFromLink { get; set; }
		public DateTime LastUpdate { get; set; }

		static SQLiteAsyncConnection _dbConn;

		[Ignore]
		public static SQLiteAsyncConnection DBConn
		{
			get
			{
				if (_dbConn == null)
				{
					_dbConn = new SQLiteAsyncConnection(DependencyService.Get<IAssetsFileHelper>().GetDBFilePath("SavedTexts.db3"), true);
				}
				return _dbConn;
			}
		}

		public Guid ID { get; set; }

		public FeedInfo()
		{

		}

		/// <summary>
		/// Without a separate link, LinkURL falls back to the feed URL itself.
		/// </summary>
		public FeedInfo(string url, string title)
		{
			URL = url;
			Title = title;
			LinkURL = url;
		}

		public FeedInfo(string url, string title, string linkURL)
		{
			URL = url;
			Title = title;
			LinkURL = linkURL;
		}

		public async Task Save()
		{
			try
			{
				await DBConn.CreateTableAsync<FeedInfo>();
				// An empty ID marks an unsaved record. Once it is assigned, later saves replace
				// the same row instead of adding another.
				if (ID == Guid.Empty)
				{
					ID = Guid.NewGuid();
				}

				await DBConn.InsertOrReplaceAsync(this);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "Save");
			}
		}

		public static async Task<List<FeedInfo>> GetList()
		{
			try
			{
				await DBConn.CreateTableAsync<FeedInfo>();
				return await DBConn.Table<FeedInfo>().OrderByDescending(n => n.Title).ToListAsync();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "GetList");
				return new List<FeedInfo>();
			}
		}
	}
}
