/*
 * Lists the feeds held in Settings.Feeds with remove, add and restore-defaults controls, and opens
 * EditFeedPage for editing. The whole list view is rebuilt from Settings on every appearance and
 * after each change, so row indexes match positions in Settings.Feeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TorlaDex.UI.CustomControls;

namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
	public class FeedSettingsPage : PELMETRAContentPage
	{
		public System.Collections.ObjectModel.ObservableCollection<FeedConfigViewModel> Entries { get; set; } 

		PELMETRAListView lvFeeds = new PELMETRAListView();

		public FeedSettingsPage() : base(true)
		{
			Title = "Link Settings";
			BackgroundColor = Color.Black;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			ResetList();
		}

		void ResetList()
		{
			lvFeeds = new PELMETRAListView();
			lvFeeds.Margin = DEFAULT_PAGE_MARGIN;
			lvFeeds.HasUnevenRows = true;

			// Each view model carries its position in Settings.Feeds, which is passed to
			// EditFeedPage when the row is tapped.
			Entries = new System.Collections.ObjectModel.ObservableCollection<FeedConfigViewModel>(Settings.Feeds.Select((n, i) => new FeedConfigViewModel(n, i)));
			lvFeeds.ItemsSource = Entries;

			lvFeeds.ItemTemplate = new DataTemplate(typeof(CustomCellFeedConfig));


			// Replaces the static handler that every CustomCellFeedConfig calls. The feed is
			// removed from the list in place, then the list is passed back through the
			// Settings.Feeds setter, and the rebuild renumbers the remaining rows.
			CustomCellFeedConfig.OnRemove = vm =>
			{
				Settings.Feeds.Remove(vm.FeedInfo);
				Entries.Remove(vm);
				Settings.Feeds = Settings.Feeds;
				ResetList();
			};


			var btnRestoreDefaults = new PELMETRAButton("Restore defaults");
			btnRestoreDefaults.Clicked += BtnRestore_Clicked;

			var btnAdd = new PELMETRAButton("Add RSS Feed");
			btnAdd.Clicked += BtnAddFeed_Clicked;

			var footer = new StackLayout();
			footer.AddChild(btnAdd);
			footer.AddChild(btnRestoreDefaults);

			lvFeeds.Footer = footer;

			lvFeeds.ItemTapped += LvFeeds_ItemTapped;

			Content = lvFeeds;
		}

		private async void LvFeeds_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			FeedConfigViewModel vm = e.Item as FeedConfigViewModel;
			await Navigation.PushAsync(new EditFeedPage(vm.Index));
		}

		private async void BtnAddFeed_Clicked(object sender, EventArgs e)
		{
			// -1 is the index passed when no existing row is involved.
			await Navigation.PushAsync(new EditFeedPage(-1));
		}

		private async void BtnRestore_Clicked(object sender, EventArgs e)
		{
			if (await DisplayAlert("Warning", "This will delete any feeds you've added here. Continue?", "OK", "Cancel"))
			{
				Settings.Feeds = Settings.DefaultFeeds;
				ResetList();
			}
		}
	}
}
