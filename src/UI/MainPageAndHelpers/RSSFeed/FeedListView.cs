/*
 * Shows feed items in a list, newest first, filtered by the parent page's selected feed and
 * difficulty range. Init loads the stored items and shows the matching ones. It then starts a
 * background thread that fetches every configured feed and adds unseen items to the list on the
 * main thread. Those items go to LoadDiffAndSaveOnlineFeedItems, which computes difficulty and
 * stores the ones containing Chinese text. FilterItems rebuilds the shown list from the saved and
 * online collections. Tapping an item loads or creates its saved text and, if licensing allows,
 * opens it in a text page.
 */
using FFImageLoading.Forms;
using TorlaDex.Model;
using TorlaDex.Model.Annotator;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.TextPageAndHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
    public class FeedListView : PELMETRAListView
    {
        #region Variables

        /// <summary>
        /// The list's ItemsSource, kept sorted by publication date, newest first, by
        /// AddToShownIfFitsCriteria.
        /// </summary>
        public PELMETRAObservableCollection<FeedLVViewModel> ShownFeedItems =
            new PELMETRAObservableCollection<FeedLVViewModel>();

        /// <summary>
        /// Null until LoadFeeds runs, which is why FilterItems checks it before use.
        /// </summary>
        public PELMETRAObservableCollection<FeedLVViewModel> OnlineFeedItems;
        public PELMETRAObservableCollection<FeedLVViewModel> SavedFeedItems;

        public List<SavedText> SavedTexts;

        private RSSFeedPage Parent { get; }
        private Thread tLoadFeeds { get; set; }
        private int FeedIndex { get { return Parent.SelFeedIndex; } }
        private int FromDiff { get { return Parent.SelFromIndex; } }
        private int ToDiff { get { return Parent.SelToIndex; } }
        /// <summary>
        /// A selected range of 1 to this value switches the difficulty filter off.
        /// </summary>
        private int MAX_DIFF = 9;
        /// <summary>
        /// Static, so it is shared by every FeedListView. While it is true, LoadFeeds returns at
        /// once.
        /// </summary>
        public static bool FeedsUpdated { get; set; }
        #endregion

        public FeedListView(RSSFeedPage parent)
        {
            Parent = parent;
        }

        public async Task Init()
        {
            try
            {
                SavedTexts = await SavedText.GetList();
                List<FeedLVViewModel> vmList =
                    (await FeedItem.GetList()).Select((n, i) => new FeedLVViewModel(n, i)).ToList();

                this.SavedFeedItems = new PELMETRAObservableCollection<FeedLVViewModel>(vmList);
                ItemTemplate = new DataTemplate(typeof(CustomCellFeed));
                ItemTapped += FeedListView_ItemTapped;
                HasUnevenRows = true;
                ItemsSource = ShownFeedItems;
                foreach (FeedLVViewModel savedItem in SavedFeedItems.OrderBy(n => n.Item.PubDate))
                {
                    AddToShownIfFitsCriteria(savedItem);
                }

                // Only one loader thread per instance, so calling Init again does not start
                // another.
                if (tLoadFeeds == null)
                {
                    // LoadFeeds is async, so this thread runs it only until its first incomplete
                    // await.
                    tLoadFeeds = new Thread(() => LoadFeeds());
                    tLoadFeeds.Priority = ThreadPriority.BelowNormal;
                    tLoadFeeds.IsBackground = true;
                    tLoadFeeds.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "Init");
            }
        }

        private async Task LoadFeeds()
        {

            try
            {
                if (FeedsUpdated) return;
                // Show Busy here
                ThreadHelper.DoOnMainThread(() => Parent.IsBusy = true);

                // Set before fetching, so a second call made during the fetch also returns
                // straight away.
                FeedsUpdated = true;

                List<FeedLVViewModel> allItems = new List<FeedLVViewModel>();
                OnlineFeedItems = new PELMETRAObservableCollection<FeedLVViewModel>();
                foreach (FeedInfo f in Settings.Feeds)
                {
                    try
                    {
                        // Checked once per feed, so a cancel takes effect before the next feed is
                        // fetched, not during one.
                        if (RSSFeedPage.CancelLoading)
                        {
                            ThreadHelper.DoOnMainThread(() => Parent.IsBusy = false);
                            return;
                        }
                        List<FeedItem> feedItems = await FeedService.GetFeedItems(f);
                        List<FeedLVViewModel> feedItemVMs = feedItems.Select((n, i) => new FeedLVViewModel(n, i)).ToList();
                        allItems.AddRange(feedItemVMs);
                        ThreadHelper.DoOnMainThread(() =>
                        {
                            foreach (FeedLVViewModel item in feedItemVMs)
                            {
                                // An item counts as already shown when both its publication date
                                // and its title match. The copy already in the list stays.
                                if (!ShownFeedItems.Any(n => n.Item.PubDate == item.Item.PubDate && n.Item.Title == item.Item.Title))
                                {
                                    AddToShownIfFitsCriteria(item);
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failing feed is reported and skipped, and the remaining feeds are
                        // still fetched.
                        PELMETRAToast.Show($"Feed {f.URL} could not be updated: {ex.Message}", suppressDefaultSpeech: false);
                    }
                }
                // Replaced only after all feeds are done, so until then FilterItems sees the empty
                // collection created above.
                OnlineFeedItems = new PELMETRAObservableCollection<FeedLVViewModel>(allItems.OrderByDescending(n => n.Item.PubDate));
                // Not awaited: as an async void method it keeps running after this method clears
                // the busy flag.
                LoadDiffAndSaveOnlineFeedItems();
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "LoadFeeds");
            }

            ThreadHelper.DoOnMainThread(() => Parent.IsBusy = false);
        }

        public async Task<bool> FilterItems()
        {

            // Rebuilt from scratch: saved items first, then online items not already present by
            // date and title.
            ShownFeedItems.Clear();
            foreach (var itemVM in SavedFeedItems)
            {
                AddToShownIfFitsCriteria(itemVM);
            }
            if (OnlineFeedItems != null)
            {
                foreach (var itemVM in OnlineFeedItems.ToList())
                {
                    if (!ShownFeedItems.Any(n => n.Item.PubDate == itemVM.Item.PubDate && n.Item.Title == itemVM.Item.Title))
                        AddToShownIfFitsCriteria(itemVM);
                }
            }
            // When FeedsUpdated is already true, this returns at once and no fetch happens.
            await LoadFeeds();
            return ShownFeedItems.Count > 0;
        }
        public void AddToShownIfFitsCriteria(FeedLVViewModel itemVM)
        {
            bool filterByDiff = true;
            // Example: a range of 1 to 9 shows all difficulties. A range of 2 to 5 keeps only
            // items whose Difficulty lies in 2 to 5, both ends included.
            if (FromDiff == 1 && ToDiff == MAX_DIFF)
                filterByDiff = false;

            if (!filterByDiff || (itemVM.Difficulty >= FromDiff && itemVM.Difficulty <= ToDiff))
            {
                // A negative FeedIndex means all feeds. Otherwise the item's feed URL must equal
                // the selected feed's URL.
                if (FeedIndex < 0 || Settings.Feeds[FeedIndex].URL == itemVM.Item.FeedURL)
                {
                    int position = -1;

                    // Finds the first shown item older than the new one. E.g. shown dates 5, 3, 1
                    // and a new item dated 4 give position 1, so the list becomes 5, 4, 3, 1. An
                    // item no newer than any shown one is appended, and equal dates go after
                    // existing ones.
                    for(int i=0;i<ShownFeedItems.Count;i++)
                    {
                        if (itemVM.Item.PubDate > ShownFeedItems[i].Item.PubDate)
                        {
                            position = i;
                            break;
                        }
                    }
                    if (position >= 0)
                        ShownFeedItems.Insert(position, itemVM);
                    else
                        ShownFeedItems.Add(itemVM);
                }
            }
        }

        /// <summary>
        /// Get difficulty of each new item in OnlineFeedItems, and save each.
        /// </summary>
        private async void LoadDiffAndSaveOnlineFeedItems()
        {
            try
            {
                // A snapshot, because SavedFeedItems is added to on the main thread while this
                // loop runs.
                FeedLVViewModel[] originalSaved = SavedFeedItems.ToArray();
                foreach (FeedLVViewModel vm in OnlineFeedItems.OrderByDescending(n => n.PubDate))
                {
                    if (RSSFeedPage.CancelLoading) return;
                    // Saved items are matched by feed title and title, not by date, and matching
                    // ones are skipped.
                    if (originalSaved.FirstOrDefault(n => n.FeedTitle == vm.FeedTitle && n.Title == vm.Title) == null)
                    {
                        // If doesn't already exist in saved list
                        string content = HtmlToText.ConvertHtml(vm.Item.Content);
                        // Items without Chinese text are neither stored nor added to
                        // SavedFeedItems, so each run of this method checks them again.
                        if (Hanzi.ContainsHanzi(content))
                        {
                            SavedText st = new SavedText(vm.Title, 0, DSTextType.PlainText, canBeEdited: true);
                            st.SetText(content);
                            st.Difficulty = TextInfo.GetCharBasedDifficulty(content);

                            st.HasTrad = Hanzi.IsTextTrad(content);
                            // Only the difficulty is carried over to the view model, and it can
                            // change whether the item passes the difficulty filter.
                            vm.Update(st.Difficulty);
                            if (this.ShownFeedItems.Contains(vm))
                            {
                                // in case difficulty is big enough to make the text show in LV
                                ThreadHelper.DoOnMainThread(() =>
                                {
                                    ShownFeedItems.ReportItemChange(vm);
                                });
                            }
                            else
                            {
                                ThreadHelper.DoOnMainThread(() =>
                                {
                                    // Checked again on the main thread, since the list may have
                                    // changed between queuing this work and running it.
                                    if (!ShownFeedItems.Contains(vm) && !ShownFeedItems.Any(n => n.Item.PubDate == vm.Item.PubDate && n.Item.Title == vm.Item.Title))
                                        AddToShownIfFitsCriteria(vm);
                                });
                            }
                            // Stored and then added to SavedFeedItems, so that later runs and
                            // FilterItems treat the item as saved.
                            await vm.Item.SaveNew();
                            ThreadHelper.DoOnMainThread(() => SavedFeedItems.Add(vm));
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Logger.LogException(ex, Logger.LogType.Error, "LoadDiffAndSaveOnlineFeedItems");
            }
        }

        public void CancelLoading() { }

        private async void FeedListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                this.CancelLoading();
                Parent.BusyIndicator.ShowMsg("Loading...");
                Globals.StartDelayed(async () =>
                {
                    FeedLVViewModel item = e.Item as FeedLVViewModel;

                    // The saved text shares the feed item's ID, so an item opened before is reused
                    // without fetching its content again.
                    SavedText st = await SavedText.GetSavedText(item.Item.ID);
                    if (st == null)
                    {
                        st = new SavedText(item.Title, 0, DSTextType.PlainText, canBeEdited: true);
                        st.ID = item.Item.ID;
                        string text = await item.Item.GetContent();
                        // Only content with Chinese text is stored and counted toward the link
                        // total. Otherwise the user is told, and nothing opens.
                        if (Hanzi.ContainsHanzi(text))
                        {
                            // Mark news item as read
                            item.Item.Read = true;
                            await item.Item.SaveEdit();
                            await st.SaveNew(text);
                            Licensing.IncrementTotalLinkCount();
                        }
                        else
                        {
                            await Parent.DisplayAlert("No Chinese text", "This item doesn't contain any Chinese text", "OK");
                            Parent.BusyIndicator.Hide();
                            return;
                        }
                    }

                    if (Licensing.CanOpenLink)
                    {
                        // This applies without the Links module once the free period has ended.
                        // The toast shows the remaining free links, e.g. FreeLinks 10 and
                        // TotalLinkCount 7 give 3 more.
                        if (!Licensing.HasModule(Modules.Links) && DateTime.Now > Licensing.FreeUntilDate)
                            PELMETRAToast.Show($"Part of Links-Premium-Module\r\nFree trial allows you to open " +
                                $"{Licensing.FreeLinks - Licensing.TotalLinkCount} more links", false);
                        Annotation.SavedText = st;
                        // Hiding the busy indicator and navigating are UI work, so both run on the
                        // main thread.
                        ThreadHelper.DoOnMainThread(async () =>
                        {
                            Parent.BusyIndicator.Hide();
                            await Navigation.PushAsync(new TextPage());
                        });
                    }
                    else
                    {
                        // Here the busy indicator is hidden first, so the premium message is not
                        // shown over it.
                        ThreadHelper.DoOnMainThread(async () =>
                        {
                            Parent.BusyIndicator.Hide();
                            await Parent.ShowPremiumMsg(Modules.Links, "Premium Feature");
                        });
                    }
                }
                , 500);
            }
            catch (Exception ex)
            {
                await Parent.ShowErrorMessage(ex);
            }
        }
    }
}
