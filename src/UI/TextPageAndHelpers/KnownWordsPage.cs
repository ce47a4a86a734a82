/*
 * Shows the user's known words in a list whose header holds a date filter and an
 * include-characters checkbox, and lets the user export, clear, or turn them into a readable text
 * of sentences. Each time the page appears it rebuilds its layout in Init, attaches menu items and
 * calls ResetList. ResetList clears the view model's entries and reloads them in a delayed task,
 * filtering by the picker date and the characters flag, then rebinds the list and sets the
 * empty-state label. The sample-sentence button loads the known words itself, collects sentences
 * for them and saves the result as a text opened in a TextPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorlaDex.UI.CustomControls;
using TorlaDex.Model;
using TorlaDex.UI.VocabListAndHelpers;

namespace TorlaDex.UI.TextPageAndHelpers
{
    public class KnownWordsPage : PELMETRAContentPage
    {
        public List<MiniDictEntry> WordsPage { get; set; } = new List<MiniDictEntry>();

        private ListView lvVocab;
        private PELMETRAWhiteLabel lblEmpty = new PELMETRAWhiteLabel();
        /// <summary>
        /// Its Entries collection is both the list's ItemsSource and the source that the exports
        /// read.
        /// </summary>
        private VocabPageViewModel vm = VocabPageViewModel.GetKnownWordsViewModel();

        private DatePicker dpFrom = new DatePicker();
        private PELMETRACheckBox chkChars = new PELMETRACheckBox("Include characters", false);
        private Grid gMain = new Grid();
        private PELMETRACheckBox chkLearnedAfter = new PELMETRACheckBox("Learned after ", true) { VerticalOptions = LayoutOptions.Center };

        public KnownWordsPage() : base(true)
        {
            Title = "Known Words";

            Appearing += KnownWordsPage_Appearing;

            BackgroundColor = Color.Black;

            // Sets the lower bound to midnight thirty days before today; because the date filter
            // starts checked, the first load shows only words learned in that window.
            dpFrom.Date = DateTime.Now.Date.Subtract(new TimeSpan(30,0,0,0));
            dpFrom.DateSelected += DpFrom_DateSelected;
        }

        /// <summary>
        /// Runs on every appearance, so layout, menu and list are rebuilt each time; Init must
        /// finish before ResetList, which binds to the lvVocab that Init creates.
        /// </summary>
        private async void KnownWordsPage_Appearing(object sender, EventArgs e)
        {

            await Init();

            Logger.LogMessage("Known Words Page opened");
            
            // A confirmed clear deletes both known words and known characters, then reloads so the
            // empty-state message is shown.
            PELMETRAMenuItem miDeleteAll = new PELMETRAMenuItem("Clear Known Words",async () => 
            {
                if (await DisplayAlert("Clear Known Words", "Are you sure you want to do this? All your known words and characters will be deleted!", "Yes", "No"))
                {
                    await KnownWordsList.DefInst.DeleteAll();
                    await KnownWordsList.DefInst.DeleteAllChars();
                    PELMETRAToast.Show("Known Words cleared", true);
                    ResetList();
                }
            },"clear.png");

            // The list is reloaded after SwitchDictionary(true) completes, so it reflects the
            // switch.
            PELMETRAMenuItem miChangeDict = new PELMETRATradSimplMenuItem(this, async () => 
            {
                await SwitchDictionary(true);
                ResetList();
            });
        
            InitMenu(miDeleteAll, miChangeDict);

            ResetList();
            
        }

        public async Task Init()
        {
            // A new list view is created on each call and replaces the one ResetList binds to.
            lvVocab = new PELMETRAListView
            {
                BackgroundColor = Settings.BackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(CustomCellVocabVocabList))
            };
            
            var grid = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto);            
            // Removing before adding keeps one handler per checkbox even though Init runs on every
            // appearance; otherwise each visit would add another handler and one toggle would
            // trigger several reloads.
            chkLearnedAfter.Checked -= ChkLearnedAfter_Checked;
            chkLearnedAfter.Checked += ChkLearnedAfter_Checked;
            chkChars.Checked -= ChkChars_Checked1;
            chkChars.Checked += ChkChars_Checked1;

            // The checkbox takes the star column and the date picker the auto-sized column beside
            // it.
            grid.AddChild(chkLearnedAfter);
            grid.AddChild(dpFrom, 1);
            var header = new StackLayout() { BackgroundColor = Color.Black };
            header.AddChild(grid);
            
            lblEmpty.IsVisible = false;

            header.Children.Add(chkChars);            
            header.Children.Add(lblEmpty);

            lvVocab.Header = header;

            var stButtons = new StackLayout()
            {
                Margin = new Thickness(0, 0, 0, 5)
            };


            // Each export calls GetVocabList when it runs, so it uses whatever entries the view
            // model holds at that moment.
            Func<Task<string>> copyToClipboard = async () => ExportVocab.GetExportString(GetVocabList(), ExportTypes.Clipboard);

            var actionExportTXT = new Action(async () => await ExportVocab.Export(GetVocabList(), ExportTypes.Txt, this));
            var actionExportCSV = new Action(async () => await ExportVocab.Export(GetVocabList(), ExportTypes.Csv, this));

            // Exporter controls are added only on Android; elsewhere the panel holds just the
            // sample-sentence button.
            if (Globals.OnAndriod)
            {
                stButtons.Children.Add(PELMETRAExporter.Get(this, copyToClipboard, actionExportTXT, actionExportCSV));
            }

            var btnCreateText = new PELMETRAButton("Read sample sentences", false) { Large = true };
            btnCreateText.Clicked += BtnCreateText_Clicked;

            stButtons.AddChild(btnCreateText);

            var stackL = new StackLayout();
            stackL.Children.Add(lvVocab);
            stackL.Children.Add(stButtons);
            stackL.Margin = PELMETRAContentPage.DEFAULT_PAGE_MARGIN;

            // Clearing first stops repeated Init calls from stacking several layouts in the grid.
            gMain.Children.Clear();
            gMain.AddChild(stackL);

            Content = gMain; 
        }

        private void ChkChars_Checked1(object sender, ToggledEventArgs e)
        {
            ResetList(true);
        }

        private void ChkLearnedAfter_Checked(object sender, ToggledEventArgs e)
        {
            // The picker can be edited only while the date filter is active.
            dpFrom.IsEnabled = e.Value;
            if (e.Value)
            {
                PELMETRAToast.Show("Showing words learned after " + dpFrom.Date.ToShortDateString(), false);
            }
            else 
            {
                PELMETRAToast.Show("Showing all known words", false);
            }

            ResetList(true);
        }

        /// <summary>
        /// Projects the loaded view-model entries to their DictEntry values; this is empty while a
        /// reload is pending, because ResetList clears Entries first.
        /// </summary>
        List<DictEntry> GetVocabList() => (from n in vm.Entries select n.DictEntry).ToList();

        public void ResetList(bool quiet = false)
        {
            try
            {                
                quiet = false;
                if (!quiet)
                {
                    BusyIndicator.Show("Loading known words list...");
                }

                // The list is detached and emptied at once and stays empty until the delayed
                // reload below rebinds it.
                lvVocab.ItemsSource = null;
                vm.Entries.Clear();
                
                Globals.StartDelayed(async () => 
                {
                    try
                    {
                        // With the date filter off, DateTime.MinValue, the earliest value DateTime
                        // allows, is passed instead of the picker date.
                        await vm.InitKnownWordsList(chkLearnedAfter.IsChecked ? dpFrom.Date : DateTime.MinValue, chkChars.IsChecked);

                        // The empty-state text depends on the filter: an empty filtered result
                        // refers to the date range, and an empty unfiltered result explains how to
                        // mark words as known.
                        if (chkLearnedAfter.IsChecked && vm.Entries.Count == 0)
                        {
                            lblEmpty.Text = "No known words in the selected date range.";
                        }
                        else if (!chkLearnedAfter.IsChecked && vm.Entries.Count == 0)
                        {
                            lblEmpty.Text = "You haven't marked any words as known yet. Tap the check icon next to a word in the vocab list/dictionary or do flashcards to mark words as known.";
                        }
                        else
                        {
                            lblEmpty.Text = "";
                        }
                        lblEmpty.IsVisible = vm.Entries.Count == 0;

                        lvVocab.ItemsSource = vm.Entries;
                        if (!quiet)
                        {
                            BusyIndicator.Hide();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures inside the delayed reload are logged here, because the outer
                        // try only covers scheduling it.
                        Logger.LogException(ex, Logger.LogType.Error, "ResetList");
                    }

                }, 400);

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ResetList");
            }
        }

        private void DpFrom_DateSelected(object sender, DateChangedEventArgs e)
        {
            ResetList(true);
        }

        private void ChkChars_Checked(object sender, ToggledEventArgs e)
        {
            ResetList(true);
        }

        private async void BtnCreateText_Clicked(object sender, EventArgs e)
        {
            // Reads the stored known words directly rather than vm.Entries, so the characters
            // checkbox has no effect here; the date filter is applied in the loop.
            var ckWords = await KnownWordsList.DefInst.LoadList();
            if (ckWords.Count == 0)
            {
                await DisplayAlert("No known words", "You haven't marked any words as known yet", "OK");
                return;
            }
            BusyIndicator.Show().Text = "Loading...";

            var li = new List<string>();

            
            foreach (var ckWord in ckWords)
            {
                // Same date rule as the list, compared on the calendar date of LearnedAt: with the
                // picker 30 days back, a word learned yesterday passes and one learned 40 days ago
                // is skipped.
                if (chkLearnedAfter.IsChecked)
                {
                    if (ckWord.LearnedAt.Date < dpFrom.Date)
                        continue;
                }
                // Single-character keys are kept only when Globals.MiniDict has an entry for their
                // KeyTS.
                if (ckWord.Key.Length == 1 && !Globals.MiniDict.ContainsEntry(ckWord.KeyTS, true))
                    continue;

                // A word's own saved sentence is used only if it is non-empty, not yet collected,
                // and contains the word's key.
                if (!string.IsNullOrEmpty(ckWord.Sentence) && !li.Contains(ckWord.Sentence) && ckWord.Sentence.Contains(ckWord.Key))
                {
                    if (Settings.Simplified || ckWord.Sentence.Contains("tc§"))
                    {
                        li.Add(ckWord.Sentence);
                    }
                }
                // Sample sentences from HSK.DefInst are added as well, each FullLine once; the
                // li.Contains checks keep duplicate lines out across all words.
                var s = HSK.DefInst.GetSampleSentences(ckWord.KeyTS, false);
                if (s != null && s.Count > 0)
                {
                    foreach (var sen in s)
                    {
                        if (!li.Contains(sen.FullLine))
                        {
                            li.Add(sen.FullLine);
                        }
                    }
                }
            }
            if (li.Count > 0)
            {
                // With the filter on, the title becomes 'Words learned ' plus the picker date, a
                // dash and today's date, both in short date format.
                string title = "Words learned ";
                try
                {
                    if (chkLearnedAfter.IsChecked)
                    {
                        title += dpFrom.Date.ToShortDateString();
                        title += "-";
                        title += System.DateTime.Now.ToShortDateString();
                    }
                    else
                    {
                        title = "All known words";
                    }
                }
                catch (Exception)
                {

                }
                var st = new SavedText(title, 0, DSTextType.DSText, true);
                st.NoSplit = true;
                // The collected sentences become one newline-separated text, one sentence per
                // line.
                var content = string.Join("\n", li);
                await st.Save(content);

                // The saved text is stored in Annotation.SavedText and the busy indicator hidden
                // before TextPage is pushed.
                Annotation.SavedText = st;
                BusyIndicator.Hide();
                await Navigation.PushAsync(new TextPage());
            }
            else
            {
                // No sentence passed the filters, so nothing is saved and the user is told.
                BusyIndicator.Hide();
                await DisplayAlert("Error", "Sorry, we couldn't find sample sentences for any of your known words", "OK");
            }


        }
    }

}
