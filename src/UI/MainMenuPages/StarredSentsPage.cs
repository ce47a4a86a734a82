/*
 * Lists the user's starred sentences from a chosen date onward, newest first, and can bundle them
 * into a new saved text opened in the reading page. The list is loaded from
 * StarredSentsList.DefInst on first appearance, on each date change, after the menu switches
 * script and after clearing. Each row is a CustomCellStarredSentsPage whose star tap goes through
 * the static OnRemove callback, which the page constructor points at its own RemoveEntry. Because
 * that callback is static, the page built last decides what every cell's star does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.TextPageAndHelpers;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages
{
    public class StarredSentsPage : PELMETRAContentPage
    {
        /// <summary>
        /// Null until the first ShowList run. The Appearing handler uses this to load the list only
        /// once and leaves later reloads to the date picker and the menu actions.
        /// </summary>
        public ObservableCollection<StarredSent> Entries;
        ListView lvVocab = new PELMETRAListView() { BackgroundColor = Settings.BackgroundColor };
        Label lblNoKnownSents = new Label() { IsVisible = false, Text = "You haven't starred any sentences yet. Tap the star next to the translation to star it." };
        DatePicker dpFrom = new DatePicker();
        Grid gMain = new Grid();

        public StarredSentsPage() : base()
        {
            BackgroundColor = Color.Black;
            Title = "Starred Sentences";
            Appearing += StarredSentsPage_Appearing;
            dpFrom.DateSelected += DpFrom_DateSelected;
            lvVocab.VerticalOptions = LayoutOptions.FillAndExpand;
            lvVocab.HasUnevenRows = true;
            lvVocab.ItemTemplate = new DataTemplate(typeof(CustomCellStarredSentsPage));

            CustomCellStarredSentsPage.OnRemove = RemoveEntry;


            StackLayout slMain = new StackLayout();
            // Defaults the filter to midnight 30 days before today, so the first load shows about
            // the last month of starred sentences.
            dpFrom.Date = DateTime.Now.Date.Subtract(new TimeSpan(days: 30, hours: 0, minutes: 0, seconds: 0));
            StackLayout slDate = new StackLayout() { Orientation = StackOrientation.Horizontal };
            slDate.Children.Add(new Label() { Text = "Show sentences starred after ", VerticalOptions = LayoutOptions.Center });
            slDate.Children.Add(dpFrom);
            slMain.Children.Add(slDate);
            slMain.Children.Add(lblNoKnownSents);
            slMain.Children.Add(lvVocab);

            Grid gHeader = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Star, GridLength.Auto);
            // Invisible image in the Auto first column, so the header reserves about a star's
            // width and the titles line up with the cells' sentence and date columns.
            gHeader.Children.Add(new CachedImage() { Source = "remove.png", Opacity = 0 });
            gHeader.Children.Add(new PELMETRALabel("Sentence"), 1, 0);
            gHeader.Children.Add(new PELMETRALabel("Starred at"), 2, 0);
            lvVocab.Header = gHeader;


            StackLayout slButtons = new StackLayout() { Margin = new Thickness(0.0, 0.0, 0.0, 5.0) };
            PELMETRAButton btnOpenNew = new PELMETRAButton("Open as new text", false) { Large = true };
            btnOpenNew.Clicked += BtnOpenNew_Clicked;
            slButtons.AddChild(btnOpenNew);
            slMain.Children.Add(slButtons);
            slMain.Padding = DEFAULT_PAGE_MARGIN;
            gMain.AddChild(slMain);
            Content = gMain;

            Logger.LogMessage("StarredSentsPage opened");
        }

        private async void BtnOpenNew_Clicked(object sender, EventArgs e)
        {
            List<string> sentlist = await this.GetSentenceList();

            // The count comes from the filtered list, so this alert also shows when sentences are
            // stored but all fall before the date or fail the script filter.
            if (sentlist.Count == 0)
            {
                await DisplayAlert("No starred sentences",
                "You haven't starred any sentences yet",
                "OK");

                return;
            }

            string name = "Starred sentences ";

            // If date formatting throws, the name keeps only the fixed prefix.
            try
            {
                name += DateTime.Now.ToShortDateString();
            } catch(Exception)
            {
            }


            // NoSplit is set, and each sentence is written on its own line with its line breaks
            // removed after a leading #insertlinebreak line, so one starred sentence stays one
            // line of the saved text.
            SavedText st = new SavedText(name, 0, DSTextType.DSText, true);
            st.NoSplit = true;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#insertlinebreak");

            foreach (string s in sentlist)
            {
                sb.AppendLine(s.RemoveNewLine());
            }

            await st.Save(sb.ToString());
            // The new TextPage gets no arguments, and Annotation.SavedText is the only link shown
            // to the text just saved, so it is set before the push.
            Annotation.SavedText = st;

            await this.Navigation.PushAsync(new TextPage());
        }

        /// <summary>
        /// Returns the sentences starred on or after the picker date, in stored order. With
        /// Settings.Simplified on, every such sentence is taken. Otherwise a sentence qualifies
        /// only when Settings.Traditional is on and the sentence contains the tc§ marker.
        /// </summary>
        private async Task<List<string>> GetSentenceList()
        {
            List<string> sents = new List<string>();
            List<StarredSent> starredSents = await StarredSentsList.DefInst.LoadList();
            foreach (StarredSent ss in starredSents)
            {
                if (ss.LearnedAt >= dpFrom.Date)
                {
                    if (Settings.Simplified || (Settings.Traditional && ss.Sentence.Contains("tc§")))
                    {
                        sents.Add(ss.Sentence);
                    }
                }
            }

            return sents;
        }

        /// <summary>
        /// Acts as a toggle on the row's DisplayString. The text before the first newline, with
        /// carriage returns stripped, is the sentence key. If that sentence is stored it is
        /// deleted; otherwise it is added again with the full key string. The shown Entries are not
        /// reloaded here.
        /// </summary>
        private async void RemoveEntry(string key)
        {
            string[] part = key.Split('\n');
            string sentence = part[0];
            sentence = sentence.Replace("\r", "");

            if (StarredSentsList.DefInst.IsInListSync(sentence))
            {
                await StarredSentsList.DefInst.Delete(sentence);
            }
            else
            {
                StarredSent starredSent = new StarredSent(sentence, key);
                await starredSent.AddToList();
            }
        }

        private async void DpFrom_DateSelected(object sender, DateChangedEventArgs e)
        {
            await ShowList();
        }

        private async void StarredSentsPage_Appearing(object sender, EventArgs e)
        {
            // Only the first appearance loads the list; the menu below is rebuilt on every
            // appearance.
            if (Entries == null)
                await ShowList();

            PELMETRATradSimplMenuItem swapState = new PELMETRATradSimplMenuItem (this, async () =>
            {
                await SwitchDictionary(true);
                await ShowList();
            });

            PELMETRAMenuItem clearhist = new PELMETRAMenuItem("Clear Starred Sentences", async () =>
            {
                if (await this.DisplayAlert(title: "Clear Starred Sentences", message: "Are you sure you want to do this? All your starred sentences will be deleted!", accept: "Yes", cancel: "No"))
                {
                    await StarredSentsList.DefInst.DeleteAll();
                    PELMETRAToast.Show("Starred Sentences cleared", false);
                    await ShowList();
                }
            }, "clear.png");


            this.InitMenu(clearhist, swapState);
        }

        public async Task ShowList()
        {
            // Applies only the date filter and not the script filter of GetSentenceList, so the
            // list can show sentences that the Open button leaves out. With the picker at 30 days
            // ago, a sentence starred 31 days ago is hidden.
            List<StarredSent> starredSents = await StarredSentsList.DefInst.LoadList();

            IOrderedEnumerable<StarredSent> shown = (from c in starredSents
                                                     where c.LearnedAt >= dpFrom.Date
                                                     orderby c.LearnedAt descending
                                                     select c);

            Entries = new ObservableCollection<StarredSent>(shown);
            lvVocab.ItemsSource = Entries;

            lblNoKnownSents.IsVisible = Entries.Count == 0;
            lvVocab.IsVisible = Entries.Count > 0;
        }
    }


    /// <summary>
    /// Row for one StarredSent: a tappable star, the bound DisplayString and the bound
    /// LearnedAtDate in a three-column grid that matches the page header.
    /// </summary>
    public class CustomCellStarredSentsPage : ViewCell
    {
        TapGestureRecognizer tgr { get; set; } = new TapGestureRecognizer();
        PELMETRAStarIcon imgStar = new PELMETRAStarIcon(true) { Margin = new Thickness(4,0,0,0) };
        PELMETRALabel lblKeyString = new PELMETRALabel();
        PELMETRALabel lblLearnedAt = new PELMETRALabel();

        static public Action<string> OnRemove { get; set; }

        public CustomCellStarredSentsPage()
        {
            try
            {
                tgr.Command = new Command(() =>
                {
                    // Passes the label's current text, which is the bound DisplayString, so the
                    // callback gets the row's sentence without a reference to the item.
                    OnRemove?.Invoke(lblKeyString.Text);
                });

                var grid = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Star, GridLength.Auto);
                grid.RowSpacing = 0;
                this.imgStar.IconImage.GestureRecognizers.Add(this.tgr);
                lblKeyString.SetBinding(Label.TextProperty, "DisplayString");
                lblLearnedAt.SetBinding(Label.TextProperty, "LearnedAtDate");
                grid.Children.Add(imgStar, 0, 0);
                grid.Children.Add(lblKeyString, 1, 0);
                grid.Children.Add(lblLearnedAt, 2, 0);

                View = grid;
            }
            catch (Exception e)
            {
                // A failure while building the cell is logged and leaves the cell without a View.
                Logger.LogException(e, Logger.LogType.Error);
            }
        }
    }

}
