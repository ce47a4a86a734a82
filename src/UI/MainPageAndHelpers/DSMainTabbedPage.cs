/*
 * Builds the main tab page from settings read once at construction: a local-texts tab always, a
 * stories tab only when ShowStories is on, and the RSS feed tab only when ShowRSSFeeds is on.
 */
using System;
using MediaManager;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards;
using TorlaDex.UI.MainPageAndHelpers.RSSFeed;
using TorlaDex.UI.SettingsPages;
using TorlaDex.UI.VocabListAndHelpers;
using Xamarin.Forms;

namespace TorlaDex.UI.MainPageAndHelpers;

public class DSMainTabbedPage : TabbedPage
{
    private RSSFeedPage pRSS = new RSSFeedPage();

    public DSMainTabbedPage()
    {
        Title = "DuShu - Read & Learn Chinese";
        NavigationPage.SetBackButtonTitle(this, "Main");

        // This page shows no back button itself; the "Main" title set above is what pages pushed
        // on top show for returning here.
        NavigationPage.SetHasBackButton(this, false);

        Children.Add(new LocalTextsPage(false));
        if (Settings.ShowStories)
            Children.Add(new LocalTextsPage(true));
        if (Settings.ShowRSSFeeds)
            Children.Add(pRSS);

        Appearing += DSMainTabbedPage_Appearing;
    }

    private void DSMainTabbedPage_Appearing(object sender, EventArgs e)
    {
    }
}
