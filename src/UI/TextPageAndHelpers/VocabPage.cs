/*
 * Shows a list of vocabulary entries for either the current page (WordsPage, filled by the caller)
 * or the whole annotated text, sorted by the order chosen in a picker. Every time the page
 * appears, Init rebuilds all controls, and then ResetList clears the view model and schedules
 * LoadEntries after 400 ms; LoadEntries fills vm.Entries and binds it to the list view. The picker
 * choices are kept in static fields so they carry over to later instances of the page, and the
 * sort order is also written to Settings.VocabOptions. On Android a footer offers clipboard, text
 * and CSV export of the current entries.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.TextPageAndHelpers;
using TorlaDex.UI.VocabListAndHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace TorlaDex.UI.TextPageAndHelpers
{
    public class VocabPage : PELMETRAContentPage
    {
        public List<MiniDictEntry> WordsPage { get; set; } = new List<MiniDictEntry>();

        private PELMETRAListView lvVocab;
        private PELMETRALabel lblEmpty = new PELMETRALabel("No words that fit your current criteria were found. The criteria can be changed in the settings");
        private PELMETRAPicker cmbList;
        private PELMETRAPicker cmbOrder;

        private VocabPageViewModel vm = VocabPageViewModel.GetVocabPageViewModel();

        public VocabPage() : base(true)
        {
            Title = "Vocab";
            if (!String.IsNullOrEmpty(Annotation.SavedText?.Title))
                Title += " for " + Annotation.SavedText?.Title;
            Appearing += VocabPage_Appearing;
            BackgroundColor = Color.Black;
        }

        /// <summary>
        /// -1 means no choice has been made yet; Math.Max in Init turns it into index 0.
        /// </summary>
        static int oldListVal = -1;
        static int oldOrderVal = -1;

        /// <summary>
        /// Init runs on every Appearing, so controls and handlers are created afresh each time the
        /// page is shown, and only then is the list loaded.
        /// </summary>
        private async void VocabPage_Appearing(object sender, EventArgs e)
        {
            await Init();
            Logger.LogMessage("VocabPage opened");
            await ResetList();


        }

        public async Task Init()
        {
            cmbList = new PELMETRAPicker();
            cmbList.Items.Add("current page");
            cmbList.Items.Add("all pages");
            cmbOrder = new PELMETRAPicker();
            cmbOrder.Items.Add("position in text");
            cmbOrder.Items.Add("frequency");
            cmbOrder.Items.Add("HSK & frequency");

            lvVocab = new PELMETRAListView() { BackgroundColor = Settings.BackgroundColor};
            lvVocab.VerticalOptions = LayoutOptions.FillAndExpand;
            lvVocab.HasUnevenRows = true;
            lvVocab.ItemTemplate = new DataTemplate(typeof(CustomCellVocabVocabList));

            // E.g. on the first opening oldOrderVal is -1, so index 0 ("position in text") is
            // selected.
            cmbOrder.SelectedIndex = Math.Max(0, oldOrderVal);
            cmbList.SelectedIndex = Math.Max(0, oldListVal);

            StackLayout slVocabHead = new StackLayout();
            
            var grdTop = new Grid
            {
                BackgroundColor = Color.Black,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // When the list picker is left off the grid, index 1 is forced, so LoadEntries always
            // takes the whole-text branch.
            if (Settings.FullPageMode) //Only on full page mode does it make sense to show the vocab of current page while reading a text.
            {
                grdTop.Children.Add(new Label { Text = "Show vocab from ", VerticalOptions = LayoutOptions.Center });
                grdTop.Children.Add(cmbList, 1, 0);
            }
            else
                cmbList.SelectedIndex = 1;
            grdTop.Children.Add(new Label { Text = "sorted by ", VerticalOptions = LayoutOptions.Center }, 0, 1);
            grdTop.Children.Add(cmbOrder, 1, 1);
            slVocabHead.Children.Add(grdTop);

            VocabOptions voc = Settings.VocabOptions;
            // Overrides the value restored from oldOrderVal with the stored setting; the SortOrder
            // values must follow the picker's item order.
            cmbOrder.SelectedIndex = (int)voc.SortOrder;

            StackLayout slHeadAndNoItems = new StackLayout();
            slHeadAndNoItems.Children.Add(slVocabHead);
            lblEmpty.IsVisible = false;
            slHeadAndNoItems.Children.Add(lblEmpty);
            // The pickers and the empty-list label sit in the list header, so they scroll with the
            // entries.
            lvVocab.Header = slHeadAndNoItems;

            StackLayout slFooter = new StackLayout() { Margin = new Thickness(0, 0, 0, 5) };
            // Each export action calls GetVocabList when it runs, so it exports whatever
            // vm.Entries holds at that moment.
            if (Globals.OnAndriod) //Export not yet implemented on iOS (actually is, but not tested yet)
                slFooter.Children.Add(PELMETRAExporter.Get(this, async () => { return ExportVocab.GetExportString(GetVocabList(), ExportTypes.Clipboard); }, async () => { await ExportVocab.Export(GetVocabList(), ExportTypes.Txt, this); }, async () => { await ExportVocab.Export(GetVocabList(), ExportTypes.Csv, this); }));

            var st = new StackLayout();
            st.Children.Add(lvVocab);
            st.Children.Add(slFooter);
            st.Margin = DEFAULT_PAGE_MARGIN;
            Content = st;

            // Attached only after the initial SelectedIndex assignments, so building the page does
            // not trigger a reload.
            cmbOrder.SelectedIndexChanged += CmbOrder_SelectedIndexChanged;
            cmbList.SelectedIndexChanged += CmbList_SelectedIndexChanged;

        }


        /// <summary>
        /// Unwraps each view-model entry to its DictEntry for the exporters.
        /// </summary>
        private List<DictEntry> GetVocabList()
        {
            return vm.Entries.Select((n) => n.DictEntry).ToList();
        }

        public async Task ResetList()
        {
            try
            {
                BusyIndicator.Show("Loading vocab list...");
                SetVocabOptions();
                vm.Entries.Clear();
                // LoadEntries runs after 400 ms; the busy indicator shown above stays up until
                // LoadEntries hides it.
                Globals.StartDelayed(LoadEntries, 400);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ResetList");
            }
        }

        /// <summary>
        /// Index 0 loads WordsPage. Otherwise, outside full-page mode all words load without a
        /// warning, while in full-page mode a false answer from ShowLongTextWarningIfNecessary
        /// leaves an empty list.
        /// </summary>
        private async void LoadEntries()
        {
            if (cmbList.SelectedIndex == 0)
            {
                await vm.Init(WordsPage, false, null, false, false, null);
            }
            else
            {
                bool loadAll = !Settings.FullPageMode;
                if (!loadAll)
                    loadAll = await Annotation.ShowLongTextWarningIfNecessary(this);
                if (loadAll)
                    await vm.Init(Annotation.GetAnnWords(true), false, null, false, false, BusyIndicator.ShowProgressIndicator);
                else
                    vm.InitEmptyList();
            }
            PELMETRATutorialToast.Show("VocabPageMsg", "Which vocabulary items are shown here can be configured in the settings", false);
            // The "no words" label appears only when nothing was loaded.
            lblEmpty.IsVisible = vm.Entries.Count == 0;
            lvVocab.ItemsSource = vm.Entries;
            BusyIndicator.Hide();
        }

        private void SetVocabOptions()
        {
            Settings.VocabOptions.SortOrder = (SortOrder)cmbOrder.SelectedIndex;
        }

        /// <summary>
        /// Saves the sort order before reloading, so LoadEntries and later pages see the new
        /// choice.
        /// </summary>
        private async Task SettingsValueChanged()
        {
            SetVocabOptions();
            await ResetList();
        }

        private async void BtnExportCsv_Clicked(object sender, EventArgs e)
        {
            await ExportVocab.Export(vm.Entries.Select((n) => n.DictEntry).ToList(), ExportTypes.Csv, this);
        }

        private async void BtnExportTxt_Clicked(object sender, EventArgs e)
        {
            await ExportVocab.Export(vm.Entries.Select((n) => n.DictEntry).ToList(), ExportTypes.Txt, this);

        }

        private async void CmbOrder_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cmb = sender as Picker;
            // Only a real change reloads; the new index is kept in the static field so the next
            // Init restores it.
            if (oldOrderVal != cmb.SelectedIndex)
            {
                oldOrderVal = cmb.SelectedIndex;
                await SettingsValueChanged();
            }
        }

        private async void CmbList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cmb = sender as Picker;
            if (oldListVal != cmb.SelectedIndex)
            {
                oldListVal = cmb.SelectedIndex;
                await SettingsValueChanged();

            }
        }
    }
}
