/*
 * Represents one article from a feed and persists it in SavedTexts.db3. The HTML Content is marked
 * Ignore, so it is not a column. SaveNew inserts the row, then stores the plain-text conversion
 * separately as a TextInDB keyed by the same ID. GetContent reads that text back when the
 * in-memory Content is absent, as after loading from GetList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using SQLite;
using TorlaDex.Model;

namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
	public class FeedItem
	{
		public string FeedTitle { get; set; }
		public string FeedURL { get; set; }

		public string Title { get; set; }
		public string Link { get; set; }
		public string AudioLink { get; set; }
		public DateTime PubDate { get; set; }
		public string Creator { get; set; }
		public string Category { get; set; }
		public string Description { get; set; }
		public string _content;
		[Ignore]
		public string Content
		{
			get { return _content; }
			set { _content = value; }
		}

		[PrimaryKey, NotNull]
		public Guid ID { get; set; }
		public bool Read { get; set; }
		public double Difficulty { get; set; }

		static SQLiteAsyncConnection _dbConn;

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

		/// <summary>
		/// Every new instance, including each item parsed from a download, gets a fresh ID, so
		/// re-parsing the same article yields a different ID each time.
		/// </summary>
		public FeedItem()
		{
			ID = Guid.NewGuid();
		}

		public async static Task DropTable()
		{
			await DBConn.DropTableAsync<FeedItem>();
		}

		public async Task SaveNew()
		{
			try
			{
				await DBConn.CreateTableAsync<FeedItem>();
				// InsertAsync fails on an existing ID. The exception is logged, and the TextInDB
				// save below is skipped.
				await DBConn.InsertAsync(this);

				await new TextInDB(this.ID, HtmlToText.ConvertHtml(this.Content), DSTextType.PlainText).Save();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "SaveNew");
			}
		}

		public async Task SaveEdit()
		{
			try
			{
				await DBConn.CreateTableAsync<FeedItem>();
				// Upserts only the row and leaves the stored TextInDB text unchanged.
				await DBConn.InsertOrReplaceAsync(this);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "SaveEdit");
			}
		}

		public static async Task<List<FeedItem>> GetList()
		{
			try
			{

				await DBConn.CreateTableAsync<FeedItem>();
				return await DBConn.Table<FeedItem>().OrderByDescending(n => n.PubDate).ToListAsync();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "GetList");
				return new List<FeedItem>();
			}
		}

		public async Task<string> GetContent()
		{
			if (Content != null)
				return HtmlToText.ConvertHtml(Content);

			return (await TextInDB.GetFromID(ID)).Text;
		}
	}
}
