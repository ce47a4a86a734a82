/*
 * Lists the user's starred words, optionally limited to words starred on or after a chosen date,
 * and can turn them into a readable text of sample sentences. Each time the page appears, Init
 * rebuilds the list view, its header (filter checkbox, date picker, empty-state label) and the
 * export controls. The menu is then set, and ResetList reloads the view model after a short delay.
 * Changing the checkbox or the date triggers a quiet reload. "Read sample sentences" collects
 * sentences for each starred word, saves them as a new SavedText, sets it as Annotation.SavedText
 * and opens TextPage.
 */
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.VocabListAndHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.TextPageAndHelpers
{
    public class StarredWordsPage : PELMETRAContentPage
    {
        public List<Model.MiniDictEntry> WordsPage
        {
            get;
            set;
        } = new List<Model.MiniDictEntry>();

        ListView lvVocab;
        PELMETRAWhiteLabel lblEmpty = new PELMETRAWhiteLabel();
        /// <summary>
        /// The view model's Entries collection is the list's ItemsSource and also the data that
        /// GetVocabList exports.
        /// </summary>
        VocabPageViewModel vm = VocabPageViewModel.GetStarredWordsViewModel();
        DatePicker dpFrom = new DatePicker();
        Grid gMain = new Grid();
        PELMETRACheckBox chkStarredAfter = new PELMETRACheckBox("Starred after ", true)
        {
            VerticalOptions = LayoutOptions.Center
        };

        public StarredWordsPage() : base(true)
        {
            Title = "Starred Words";
            // Init runs on every appearance, so the page content is rebuilt each time the page is
            // shown again.
            Appearing += StarredWordsPage_Appearing;
            BackgroundColor = Color.Black;
            // The filter date defaults to today's date at midnight minus 30 days.
            dpFrom.Date = DateTime.Now.Date.Subtract(new TimeSpan(30, 0, 0, 0));
            dpFrom.DateSelected += DpFrom_DateSelected;
        }

        async void StarredWordsPage_Appearing(object sender, System.EventArgs e)
        {
            await Init();
            Logger.LogMessage("Starred Words Page opened");
            // After the script is switched, the list is reloaded so the entries show in the new
            // form.
            var btnTrad = new PELMETRATradSimplMenuItem(this, async () => { await SwitchDictionary(true); ResetList(); });
            var btnClear = new PELMETRAMenuItem("Clear Starred", async () =>
            {
                // Confirmation is asked first because DeleteAll removes every starred word and
                // character. The reload afterwards shows the empty-state message.
                var b = await DisplayAlert("Clear Starred Words", "Are you sure you want to do this? All your starred words and characters will be deleted!", "Yes", "No");
                if (b)
                {
                    await Model.StarredWordsList.DefInst.DeleteAll();
                    CustomControls.PELMETRAToast.Show("Starred Words cleared", true);
                    ResetList();
                }
            }, "clear.png");
            InitMenu(btnClear, btnTrad);
            ResetList();
        }

        /// <summary>
        /// Builds fresh controls on each call. The checkbox, date picker and gMain are fields, so
        /// the filter state stays the same across appearances.
        /// </summary>
        public async Task Init()
        {
            lvVocab = new CustomControls.PELMETRAListView
            {
                BackgroundColor = Settings.BackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(VocabListAndHelpers.CustomCellStarredList))
            };

            Grid grid = CustomControls.PELMETRAGrid.GetColumnsGrid(new GridLength[] { GridLength.Star, GridLength.Auto });
            // Removing the handler before adding it keeps exactly one handler attached, even
            // though Init runs on every appearance.
            chkStarredAfter.Checked -= ChkLearnedAfter_Checked;
            chkStarredAfter.Checked += ChkLearnedAfter_Checked;
            grid.AddChild(chkStarredAfter);
            grid.AddChild(dpFrom, 1);

            var headerList = new StackLayout
            {
                BackgroundColor = Color.Black,

            };
            // The filter grid is at index 0 of the header and the empty-state label is at index 1.
            headerList.AddChild(grid);//0

            lblEmpty.IsVisible = false;
            headerList.Children.Add(lblEmpty);//1
            lvVocab.Header = headerList;

            var exportStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 5)
            };

            // These delegates call GetVocabList when they are invoked. Exports therefore contain
            // the entries loaded at that moment, with the current date filter applied.
            Func<Task<string>> getClipContents = async () =>
            {
                return Model.ExportVocab.GetExportString(GetVocabList(), Model.ExportTypes.Clipboard);
            };
            Action txt = async () => { await Model.ExportVocab.Export(GetVocabList(), Model.ExportTypes.Txt, this); };
            Action csv = async () => { await Model.ExportVocab.Export(GetVocabList(), Model.ExportTypes.Csv, this); };

            // The exporter is added only when Globals.OnAndriod is true. The sample-sentence
            // button is added on every platform.
            if (Globals.OnAndriod) exportStack.Children.Add(CustomControls.PELMETRAExporter.Get(this, getClipContents, txt, csv, null));

            var readSample = new CustomControls.PELMETRAButton("Read sample sentences", false) { Large = true };
            readSample.Clicked += BtnCreateText_Clicked;
            exportStack.AddChild(readSample);

            var rootStack = new StackLayout();
            rootStack.Children.Add(lvVocab);
            rootStack.Children.Add(exportStack);
            rootStack.Margin = DEFAULT_PAGE_MARGIN;
            // gMain is reused, so its old children are cleared to stop layouts from earlier
            // appearances from piling up.
            gMain.Children.Clear();
            gMain.AddChild(rootStack);
            Content = gMain;
        }

        private void ChkLearnedAfter_Checked(object sender, ToggledEventArgs e)
        {
            // The date picker can be edited only while the filter is on. A toast states the active
            // filter, and the list reloads without the busy overlay.
            dpFrom.IsEnabled = e.Value;
            if (e.Value) CustomControls.PELMETRAToast.Show("Showing words starred after " + dpFrom.Date.ToShortDateString(), false);
            else CustomControls.PELMETRAToast.Show("Showing all starred words", false);
            ResetList(true);
        }

        private void DpFrom_DateSelected(object sender, DateChangedEventArgs e)
        {
            ResetList(true);
        }

        private async void BtnCreateText_Clicked(object sender, EventArgs e)
        {
            // Reads the starred list straight from StarredWordsList, not from the view model, so
            // the date filter is applied again below.
            var list = (await Model.StarredWordsList.DefInst.LoadList()).ToList();
            if (list.Count == 0)
            {
                await DisplayAlert("No starred words", "You haven't starred any words yet", "OK");
                return;
            }

            BusyIndicator.Show().Text = "Loading...";
            var sentences = new List<string>();
            foreach (var sw in list)
            {
                if (chkStarredAfter.IsChecked)
                {
                    // Compares date parts only, so a word starred at any time on the chosen day is
                    // kept.
                    if (sw.LearnedAt.Date < dpFrom.Date)
                    {
                        continue;
                    }
                }
                bool found = false;

                // The word's own stored sentence is used only when it is non-empty, not already
                // collected and contains the word's key. It is also required that
                // Settings.Simplified is on or the sentence contains "tc§".
                if (!string.IsNullOrEmpty(sw.Sentence))
                {
                    if (!sentences.Contains(sw.Sentence) && sw.Sentence.Contains(sw.Key))
                    {
                        if (Settings.Simplified || (sw.Sentence.Contains("tc§")))
                        {
                            sentences.Add(sw.Sentence);
                            found = true;
                        }
                    }
                }
                // HSK sample sentences for the key are then appended, skipping any full line
                // already in the list. Since sentences is shared across words, a sentence shared
                // by two starred words appears once.
                var sampleSentences = Model.HSK.DefInst.GetSampleSentences(sw.Key, false);
                if (sampleSentences != null)
                    if (sampleSentences.Count > 0)
                    {
                        foreach (var ss in sampleSentences)
                        {
                            if (!sentences.Contains(ss.FullLine))
                            {
                                sentences.Add(ss.FullLine);
                                found = true;
                            }
                        }
                    }
                if (!found)
                {
                    Model.DSTextLine ds = new Model.DSTextLine
                    {
                        Simpl = sw.Key,
                        Translation = "Sorry, no sample sentence for this word was found"
                    };
                }
            }
            // The name is the fixed prefix plus today's short date string. If formatting the date
            // throws, only the prefix is kept.
            if (sentences.Count > 0)
            {
                string name = "Starred words ";
                try
                {
                    name += DateTime.Now.ToShortDateString();
                }
                catch (Exception ex)
                {
                }
                
                Model.SavedText st = new Model.SavedText(name, 0, Model.DSTextType.DSText, true);
                st.NoSplit = true;
                // Puts one sentence per line; three sentences give a text with two "\n"
                // separators. The text is saved before it is set as Annotation.SavedText, so
                // TextPage opens a stored text.
                string txt = string.Join("\n",sentences);
                try
                {
                    await st.Save(txt);
                }
                catch
                {
                    // Hides the busy indicator before rethrowing, so a failed save does not leave
                    // it on screen.
                    BusyIndicator.Hide();
                    throw;
                }
                Annotation.SavedText = st;
                BusyIndicator.Hide();
                await Navigation.PushAsync(new TextPage());
            }
            else
            {
                BusyIndicator.Hide();
                await DisplayAlert("Error", "Sorry, we couldn't find sample sentences for any of your starred words", "OK");
            }
            
        }
        List<Model.DictEntry> GetVocabList()
        {
            // Maps each loaded view-model entry to its DictEntry for export.
            return vm.Entries.Select(n => n.DictEntry).ToList();
        }

        /// <summary>
        /// Passing quiet as true skips the busy indicator; the filter handlers use this. The list
        /// is emptied straight away and reloaded 400 ms later through Globals.StartDelayed.
        /// DateTime.MinValue stands for no date filter.
        /// </summary>
        public void ResetList(bool quiet = false)
        {
            try
            {
                if (!quiet)
                {
                    BusyIndicator.Show("Loading starred words list...");
                }
                lvVocab.ItemsSource = null;
                vm.Entries.Clear();
                Globals.StartDelayed(async () =>
                {
                    try
                    {
                        await vm.InitStarredWordsList(chkStarredAfter.IsChecked ? dpFrom.Date : DateTime.MinValue);
                        // The empty-state text depends on whether the filter is on. The label is
                        // shown only when no entries were loaded.
                        if ((chkStarredAfter.IsChecked) && (vm.Entries.Count == 0))
                        {
                            lblEmpty.Text = "No starred words in the selected date range.";
                        }
                        else if (!chkStarredAfter.IsChecked && (vm.Entries.Count == 0))
                        {
                            lblEmpty.Text = "You haven't starred any words yet";
                        }
                        else lblEmpty.Text = "";
                        lblEmpty.IsVisible = vm.Entries.Count == 0;

                        // ItemsSource is set again only after loading finishes, since it was set
                        // to null before the delay.
                        lvVocab.ItemsSource = vm.Entries;
                        if (!quiet) BusyIndicator.Hide();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, Logger.LogType.Error, "ResetList");
                    }
                }, 400);
               
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ResetList");
            }
        }
    }
}
