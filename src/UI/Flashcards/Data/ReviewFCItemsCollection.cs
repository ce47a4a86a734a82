/*
 * Builds the review-mode flashcard list from stored word cards plus the user's known and starred
 * words. InitList clears the items, fills them through InitWordList when word cards are enabled,
 * then rebuilds indexes. Every candidate passes through the inherited AddItemIfAppropriate, which
 * consults AddItemIsPermissible here.
 */
using TorlaDex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using TorlaDex.UI.Flashcards.Config;
using static TorlaDex.UI.Flashcards.Config.FCSettings;

namespace TorlaDex.UI.Flashcards.Data
{
  public class ReviewFCItemsCollection : FlashcardItemsCollection
  {
    private FCGroups _group;
    protected override FCGroups Group => _group;

    public ReviewFCItemsCollection()
    {
      this.Mode = FCMode.Review;
    }

    #region Load Lists
    protected async override Task LoadList()
    {
      try
      {
        await DB.dbConn.CreateTableAsync<FCItem>();
        // Only cards of the current group with an empty TextID are loaded; the table is created
        // first so the query has a table to read.
        var items = await DB.dbConn.Table<FCItem>().Where(n => n.Group == this.Group
          && n.TextID == Guid.Empty)
          .ToListAsync();

        foreach (var item in items)
        {
          await AddItemIfAppropriate(item);
        }

      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed, so the list keeps whatever was added before the
        // failure.
        Logger.LogException(ex, Logger.LogType.Error);
      }
    }

    public async override Task InitList()
    {
      Items.Clear();

      if (FCSettings.ShowWords)
        await InitWordList();

      InitIndexes();
    }

    private async Task InitWordList()
    {
      // Set before LoadList, whose query filters on Group.
      _group = FCGroups.Words;

      await LoadList();

      // add known words items
      List<KnownWord> knownWordsList = await KnownWordsList.DefInst.LoadList();

      foreach (TorlaDex.Model.KnownWord kw in knownWordsList)
      {
        // With this setting off, known words whose LearnedAt is still MinValue are skipped.
        if (FCSettings.Review.ShowWordsSelectedAtSetup == false)
          if (kw.LearnedAt == DateTime.MinValue)
            continue;

        // Known words start at the known threshold; starred words below start at zero.
        FCItem fci = new FCItem(kw.Key, FCGroups.Words, FCSettings.KnownTreshold, null, -1, kw.Sentence);
        await AddItemIfAppropriate(fci);
      }

      // add starred words items
      List<StarredWord> starredWordsList = await StarredWordsList.DefInst.LoadList();

      foreach (TorlaDex.Model.StarredWord sw in starredWordsList)
      {
        FCItem fci = new FCItem(sw.Key, FCGroups.Words, 0, null, -1, sw.Sentence);
        await AddItemIfAppropriate(fci);
      }

    }
    #endregion

    #region Add list items
    protected override async Task<bool> AddItemIsPermissible(FCItem fi)
    {
      // Starred words always pass; other words pass only outside starred-only mode and when they
      // are in the known-words list.
      if (StarredWordsList.DefInst.IsInListSync(fi.Key) == false)
      {
        if (FCSettings.Review.ItemsToShow == ShowItemsMode.StarredOnly) return false;

        if (KnownWordsList.DefInst.IsInListSync(fi.Key) == false) return false;
      }

      return true;
    }
    #endregion
  }
}
