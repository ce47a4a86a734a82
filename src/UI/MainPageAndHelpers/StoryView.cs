/*
 * Renders one saved text as a tappable row for LocalTextsPage; tapping the row asks the parent
 * page to open the text. User-created texts also get a trash icon that deletes them, and texts
 * with some progress get a column with a flashcards icon and the percent read. The parent page
 * supplies navigation, alerts and the shared NavigationDisabled flag. Deletions are reported
 * through OnDelete, since this view does not remove itself from any list.
 */
using System;
using FFImageLoading.Forms;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards;
using Xamarin.Forms;
using static TorlaDex.Model.Annotator.TextInfo;

namespace TorlaDex.UI.MainPageAndHelpers;

public class StoryView : PELMETRAContentView
{
    public Action OnDelete { get; set; }
    LocalTextsPage ParentPage { get; set; }

    public StoryView(SavedText sv, LocalTextsPage parent)
    {
        this.ParentPage = parent;
        ShowStory(sv);
    }
    public void ShowStory(SavedText st)
    {
        FormattedString fsString = new FormattedString();
        // Three spans: the title, a difficulty line, and either "User created text" for editable
        // texts or the stored description. The font sizes below index these spans in that order.
        fsString.SetText(st.Title, $"\nDifficulty: {GetDifficultyText(st.Difficulty, false) }\n", st.CanBeEdited ? "User created text" : st.Description);
        fsString.Spans[0].FontSize = 20;
        fsString.Spans[1].FontSize = 15;
        fsString.Spans[2].FontSize = 14;

        PELMETRALabel l = new PELMETRALabel { FormattedText = fsString, BackgroundColor = Color.WhiteSmoke };
        // Columns are the trash icon (Auto), the text label (Star, taking the remaining width) and
        // progress (Auto); a column stays empty when its control is not added.
        Grid mainGrid = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Star, GridLength.Auto);
        mainGrid.BackgroundColor = Color.White;

        mainGrid.SetTapRecognizer(() =>
        {
            ParentPage.NavigateToTextPage(st);
        });
        if (st.CanBeEdited)
        {
            CachedImage imgTrash = new CachedImage()
            {
                Source = Settings.DarkMode ? "trash.png" : "trash_dark.png",
                WidthRequest = 32,
                HeightRequest = 32
            };
            imgTrash.SetTapRecognizer(async () =>
            {
                // Deletion happens only after the user answers Yes; OnDelete runs after the delete
                // finishes so the owner can refresh its list.
                if (await ParentPage.DisplayAlert("Sure?", $"Really delete \"{st.Title}\"?", "Yes", "No"))
                {
                    await st.Delete();
                    OnDelete?.Invoke();
                }
            });
            mainGrid.AddChild(imgTrash, 0);
        }
        mainGrid.AddChild(l, 1);

        // The progress column appears only once some of the text has been read, so unread texts
        // show no flashcards icon.
        if (st.GetPercentRead() > 0)
        {
            // Rows hold the flashcards icon at the top, a Star spacer in the middle, and the
            // percent label at the bottom (row 2).
            Grid gProgress = PELMETRAGrid.GetRowsGrid(GridLength.Auto, GridLength.Star, GridLength.Auto);
            gProgress.SetMargin(-1, 10, -1, 10);
            gProgress.WidthRequest = 50;

            CachedImage imgFC = new CachedImage()
            {
                Source = Settings.DarkMode ? "flashcards_darkmode.png" : "flashcards.png",
                WidthRequest = 32,
                HeightRequest = 32
            };
            imgFC.SetTapRecognizer(async () =>
            {
                // The flag is set before the awaited check, so a second tap during that await does
                // not start another navigation.
                if (!ParentPage.NavigationDisabled)
                {
                    ParentPage.NavigationDisabled = true;
                    if (await FCPage.CheckIfCanDoAndShowMsgIfNot(this.ParentPage, st))
                    {
                        FCPage fc = new FCPage(st);
                        await ParentPage.Navigation.PushAsync(fc);
                    }
                }
            });

            gProgress.AddChild(imgFC);
            gProgress.AddChild(new PELMETRALabel(st.GetPercentReadString()) { TotallyCentered = true }, 2);
            gProgress.Margin = 2;
            mainGrid.AddChild(gProgress, 2);
        }

        Content = mainGrid;
    }

}
