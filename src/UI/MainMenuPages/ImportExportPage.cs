/*
 * Builds a page that lets the user open an export tutorial, export data, import a picked file and
 * delete all data, each through its own button handler. Importing runs in order: storage
 * permission check, a confirmation when replacing, file selection through OpenFileHelper, then
 * ExportData.Import with the mode taken from the picker and an alert showing the returned text.
 * The picker's selected index is the only state shared between handlers.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.MainMenuPages.Tutorial;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Environment = System.Environment;

namespace TorlaDex.UI.MainMenuPages
{
    public class ImportExportPage : PELMETRAContentPage
    {
        /// <summary>
        /// Index 0 means add and index 1 means replace; the import handler reads it twice, once for
        /// the warning and once for the import mode.
        /// </summary>
        PELMETRAPicker pImportType = new PELMETRAPicker();

        public ImportExportPage() : base(true)
        {
            Title = "Export/Import";

            var btnTut = new PELMETRAMainMenuButton("Export/Import Tutorial", false);
            btnTut.SetMargin(top: 10);
            btnTut.PELMETRAClicked += BtnTut_PELMETRAClicked;

            var btnExportMr = new PELMETRAMainMenuButton("Export", false);
            btnExportMr.PELMETRAClicked += BtnExport_PELMETRAClicked;

            var btnDelete = new PELMETRAMainMenuButton("Delete all data", false);
            btnDelete.PELMETRAClicked += BtnDelete_PELMETRAClicked;

            // The order of these strings must match the index checks in the import handler, so
            // reordering them would swap add and replace.
            pImportType.ItemsSource = new string[] { "Add to existing data", "Replace existing data"};
            pImportType.SelectedIndex = 0;

            var btnImportMr = new PELMETRAMainMenuButton("Import", false);
            btnImportMr.PELMETRAClicked += BtnImport_PELMETRAClicked;


            // The delete button stays out of this stack so it can sit in its own row at the
            // bottom.
            var btnStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
            }
            .AddChild(btnTut)
            .AddChild(btnExportMr)
            .AddChild(pImportType)
            .AddChild(btnImportMr);

            // The Star row takes the remaining height and centres the stack, while the Auto row
            // sizes to the delete button beneath it.
            Content = PELMETRAGrid.GetRowsGrid(new GridLength[] { GridLength.Star, GridLength.Auto })
                .AddChild(btnStack)
                .AddChild(btnDelete, 1);
        }

        private async void BtnTut_PELMETRAClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TutorialPage(false, false, Tutorials.Export));
        }

        private async void BtnDelete_PELMETRAClicked(object sender, EventArgs e)
        {
            bool delete = await DisplayAlert("Delete everything?", "This will delete all your data in DuShu. Are you sure you want to do this?", "Yes", "No");
            if (delete)
            {
                await ExportData.DeleteAll();
            }
        }

        private async void BtnExport_PELMETRAClicked(object sender, EventArgs e)
        {
            BusyIndicator.Show("Exporting...");
            await ExportData.Export(this);
            BusyIndicator.Hide();
        }

        private async void BtnImport_PELMETRAClicked(object sender, EventArgs e)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // If permission is denied, the handler returns before any warning or file picker is
            // shown.
            bool perms = await PELMETRAPermissions.AssertStoragePermissions(this);
#pragma warning restore CS0618 // Type or member is obsolete
            if (!perms)
                return; 
            // if replace, warn user
            if (pImportType.SelectedIndex == 1)
            {
                bool im = await DisplayAlert("Warning", "Importing with this setting will DELETE ALL of your data in this app and replace it with data from the imported file. Are you sure you want to do this?", "OK", "Cancel");
                if (!im)
                    return;
            }

            PELMETRAToast.Show("Select a file to import");
            var fileContent = await OpenFileHelper();
            // A null result means the pick was cancelled or rejected, and OpenFileHelper has
            // already told the user which.
            if (fileContent == null)
                return;

            BusyIndicator.Show("Importing...");
            // Whatever string Import returns is shown unchanged in the alert below.
            string output = await ExportData.Import(fileContent, pImportType.SelectedIndex == 1 ? ImportType.Replace : ImportType.Add);
            BusyIndicator.Hide();
            await DisplayAlert("", output, "OK");
        }

        async Task<string> OpenFileHelper()
        {
            var fileData = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();
            // A missing result or missing byte array is treated as a cancelled pick.
            if (fileData == null || fileData.DataArray == null)
            {
                PELMETRAToast.Show("No file selected (or could not open selected file)", true);
                return null; // user canceled file picking
            }

            // A name is rejected only when it lacks both endings and contains a dot, so
            // "data.json" fails, while "data" and "data.rlx.txt" pass.
            if (!(fileData.FileName.EndsWith(".rlx") || fileData.FileName.EndsWith(".rlx.txt")) && fileData.FileName.Contains("."))
            {
                await DisplayAlert("Error", $"You need to pick a file with the ending \".rlx\" or  \".rlx.txt\" . Create such a file by pressing \"Export\" on the device from which you want to export the data, and send it to this device.\n(If you did select an .rlx-file from the \"Download\" folder and it's not working please move it to another folder.)", "OK");
                return null;
            }

            // The bytes are decoded with the platform's default encoding and returned as the file
            // content.
            return Encoding.Default.GetString(fileData.DataArray);
        }
    }
}
