/*
 * Shows the learner's known characters, split into two lists, with coverage of each of six HSK
 * levels. It also offers buttons to add characters, import them from the clipboard and clear the
 * list. The constructor builds the layout once, and OnAppearing, the import and clear handlers,
 * and the dictionary switch refill the labels through SetLabelsText, which reads
 * Settings.KnownChars afresh each time. Export and the Android share callback read
 * Settings.KnownChars when they run.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages
{
    public class KnownCharsPage : PELMETRAContentPage
    {
        private readonly PELMETRALabel lblHSK, lblChars, lblCharsTrad, lblCnt, lblCntTrad;
        private readonly Grid gMain;

        public KnownCharsPage() : base(true)
        {
            lblHSK = new PELMETRALabel();
            lblChars = new PELMETRALabel();
            lblCharsTrad = new PELMETRALabel();
            lblCnt = new PELMETRALabel();
            lblCntTrad = new PELMETRALabel();
            gMain = new Grid();

            Title = "Known Characters";
            BackgroundColor = Settings.BackgroundColor;

            StackLayout sl = new StackLayout { Margin = DEFAULT_PAGE_MARGIN };

            StackLayout dislbl = new StackLayout();
            // The HSK label is placed only when Settings.Simplified holds at construction, though
            // SetLabelsText still sets its text every time.
            if (Settings.Simplified)
                dislbl.AddChild(lblHSK);
            dislbl.AddChild(lblCnt);
            lblChars.BackgroundColor = Settings.BackgroundColor;
            dislbl.AddChild(lblChars);
            // The second list's labels are always placed; SetLabelsText leaves them empty when no
            // characters fall into that list.
            {
                dislbl.AddChild(lblCntTrad);
                lblCharsTrad.BackgroundColor = Settings.BackgroundColor;
                dislbl.AddChild(lblCharsTrad);
            }
            sl.AddChild(dislbl);

            PELMETRAButton btnAdd = new PELMETRAButton("Add known characters", !Settings.DarkMode) { Large = true };
            btnAdd.PELMETRAClicked += BtnAdd_Clicked;
            sl.AddChild(btnAdd);

            PELMETRAButton btnClear = new PELMETRAButton("Import known characters", !Settings.DarkMode) { Large = true };
            btnClear.PELMETRAClicked += BtnImport_PELMETRAClicked;
            sl.AddChild(btnClear);

            PELMETRAButton btnDelete = new PELMETRAButton("Clear known characters", !Settings.DarkMode) { Large = true };
            btnDelete.PELMETRAClicked += BtnClear_Clicked;
            sl.AddChild(btnDelete);

            // This list is read afresh on each export, so characters added or cleared while the
            // page is open reach the text or CSV export.
            List<string> chars() => Settings.KnownChars.ToCharArray().Select(c => c.ToString()).ToList();
            async void txtExp() => await ExportVocab.Export(chars(), ExportTypes.Txt, this);
            async void csvExp() => await ExportVocab.Export(chars(), ExportTypes.Csv, this);

            ScrollView sv = new ScrollView { Content = sl };

            // On Android an exporter control is added to the scrolling content; otherwise a share
            // menu item receives the known-characters string as it stands now.
            if (Globals.OnAndriod)
            {
                sl.Children.Add(PELMETRAExporter.Get(
                    this,
                    shareFunc: async () => Settings.KnownChars,
                    txtExport: txtExp,
                    csvExport: csvExp,
                    scrollFunc: sv.ScrollToAsync
                    ));
            }
            else
                SetMenuItems(new PELMETRAMenuItem[] { new PELMETRAMenuItem.PELMETRAShareMenuItem(Settings.KnownChars) });

            gMain.AddChild(sv);
            Content = gMain;
            Logger.LogMessage("KnownCharsPage opened");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetLabelsText();
            // The toggle switches the dictionary first and only then refreshes the labels, so the
            // split in SetLabelsText runs against the newly selected dictionary.
            InitMenu(new PELMETRAMenuItem[] { new PELMETRATradSimplMenuItem(this, async () => { await SwitchDictionary(true); SetLabelsText(); }) });
        }

        private void SetLabelsText()
        {
            string chars = "", charsTrad = "";
            // A character with an entry in Globals.MiniDict goes to the first list, and every
            // other character goes to the second. For example, if two of three known characters
            // have entries, the labels read 2 and 1.
            foreach (char c in Settings.KnownChars)
            {
                if (Globals.MiniDict.ContainsEntry(c))
                    chars += c;
                else
                    charsTrad += c;
            }

            string lbl = Settings.Traditional ? "traditional" : "simplified";
            lblCnt.Text = $"You know the following {chars.Length} {lbl} characters:";
            lblChars.Text = chars;

            // The label word is flipped here, so the second list is named for the other script.
            lbl = Settings.Traditional ? "simplified" : "traditional";
            if (charsTrad.Length > 0)
            {
                lblCntTrad.Text = $"You also know the following {charsTrad.Length} {lbl} characters:";
                lblCharsTrad.Text = charsTrad + "\n(this list includes only " + lbl + " characters that " +
                    "differ from the " + (Settings.Traditional ? "traditional" : "simplified") + " version)";
            }
            else
                lblCntTrad.Text = lblCharsTrad.Text = "";

            lblHSK.Text = HSKLevels();
        }

        private async void BtnImport_PELMETRAClicked(object sender, System.EventArgs e)
        {
            try
            {
                if (await DisplayAlert("Import", "Copy the list of known characters, we'll import it from the clipboard. " +
                    "All characters in the text you copy will be added to your list of known characters",
                    "Import", "Cancel"))
                {
                    int cnt = 0;
                    string clipboard = ClipboardService.GetClipboard();

                    // Only characters that pass Hanzi.IsHanzi are added. cnt counts every
                    // occurrence passed to AddKnownChar, so a character copied twice adds two to
                    // the toast figure.
                    foreach (char c in clipboard)
                        if (Hanzi.IsHanzi(c))
                        {
                            await Settings.AddKnownChar(c, true);
                            cnt++;
                        }

                    PELMETRAToast.Show($"Successfully imported {cnt} known characters", true);
                    SetLabelsText();
                }
            }
            catch (System.Exception ex)
            {
                // Failures from reading the clipboard or adding a character are shown by
                // ShowErrorMessage instead of escaping the async void handler.
                await ShowErrorMessage(ex);
            }
        }

        private string HSKLevels()
        {
            string retVal = "You currently know\r\n";

            // Each of the six levels reports known characters divided by the level's length. For
            // example, 75 of 150 gives 50.0, formatted as "50.0" and padded to " 50.0", so figures
            // up to 100.0 line up.
            for (int i = 0; i < 6; i++)
            {
                int cnt = 0;
                foreach (char c in Hanzi.HSKLevelChars[i].ToCharArray())
                    if (Settings.KnownChars.Contains(c))
                        cnt++;

                double pct = ((double)cnt / (double)Hanzi.HSKLevelChars[i].Length) * 100;
                retVal += pct.ToString("#0.0").PadLeft(5) + $"% of the characters in HSK{i + 1}\r\n";
            }

            retVal += "(HSK levels only apply to simplified characters)";

            return retVal;
        }

        private async void BtnClear_Clicked(object sender, System.EventArgs e)
        {
            if (await DisplayAlert("Warning", "This will delete your entire list of known characters. Are you sure you want to do this?", "Yes", "No"))
            {
                // After the stored list is deleted, SetLabelsText re-reads the settings so that
                // the labels empty out.
                await KnownWordsList.DefInst.DeleteAllChars();
                PELMETRAToast.Show("Know chars cleared", false);
                SetLabelsText();
            }
        }

        private async void BtnAdd_Clicked(object sender, System.EventArgs e)
        {
            SetupPage sp = new SetupPage(false);
            // The handler is attached before the push so that it runs when the setup page closes.
            sp.Disappearing += Pg_Disappearing;
            await Navigation.PushAsync(sp);
        }

        private void Pg_Disappearing(object sender, System.EventArgs e)
        {
            // This writes the whole unsplit known string into the first label, without the
            // dictionary split that SetLabelsText applies.
            lblChars.Text = Settings.KnownChars;
        }
    }
}
