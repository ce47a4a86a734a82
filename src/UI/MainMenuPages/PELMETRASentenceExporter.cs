/*
 * Builds an accordion section with two checkboxes and three buttons whose click handlers pass the
 * current checkbox states to caller-supplied callbacks. The states are read when a button is
 * clicked, not when the control is built. Whether the buttons export or only show a premium alert
 * is decided once, in the constructor. Init receives the finished layout last.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages
{
    public class PELMETRASentenceExporter : CustomControls.PELMETRAAccordion
    {
        /// <summary>
        /// In every callback the boolean pair is (include pinyin, include translation), in that
        /// order. It comes straight from the two checkboxes.
        /// </summary>
        public PELMETRASentenceExporter(Func<bool, bool, Task<string>> getClipboardtext, Action<bool, bool> onTxtExport, Action<bool, bool> onCsvExport, Page parent) : base("Export", false)
        {
            StackLayout content = new StackLayout();

            var swPinyin = new CustomControls.PELMETRACheckBox("Include Pinyin", true);
            var swTrans = new CustomControls.PELMETRACheckBox("Include Translation", true);

            var btClip = new CustomControls.PELMETRAButton(false, true)
            {
                Text = "Copy text to clipboard",
                DSStyle = false,
                Large = true,
                BackgroundColor = Color.Black,
            };
            var btTxt = new CustomControls.PELMETRAButton(false, true)
            {
                Text = "Export to .txt",
                DSStyle = false,
                Large = true,
                BackgroundColor = Color.Black,
            };
            var btCsv = new CustomControls.PELMETRAButton(false, true)
            {
                Text = "Export to .csv (for Anki)",
                DSStyle = false,
                Large = true,
                BackgroundColor = Color.Black,
            };
			// The license is read only here, and the handlers are attached once. A license change
			// after construction does not rewire the buttons.
			if (!Licensing.HasFlashcardsModule)
			{
				btTxt.Clicked += async (o, e) => await parent.DisplayAlert("Premium feature", "This feature is restricted to premium users. Please upgrade to the premium version to use it.", "OK");
				btCsv.Clicked += async (o, e) => await parent.DisplayAlert("Premium feature", "This feature is restricted to premium users. Please upgrade to the premium version to use it.", "OK");
				btClip.Clicked += async (o, e) => await parent.DisplayAlert("Premium feature", "This feature is restricted to premium users. Please upgrade to the premium version to use it.", "OK");
			}
			else
			{
				// Each export button gets two handlers, which run in subscription order: the
				// export callback first, then the log entry.
				btTxt.Clicked += (o, e) => onTxtExport(swPinyin.IsChecked, swTrans.IsChecked);
				btCsv.Clicked += (o, e) => onCsvExport(swPinyin.IsChecked, swTrans.IsChecked);

				btTxt.Clicked += (o, e) => Logger.LogMessage("Export Sentences to txt");
				btCsv.Clicked += (o, e) => Logger.LogMessage("Export Sentences to csv");

                // The clipboard text is awaited before it is set, so the toast and log entry
                // appear only after the clipboard holds the text.
                btClip.Clicked += async (o, e) =>
                {
                    Xamarin.Forms.DependencyService.Get<IClipboardService>(DependencyFetchTarget.GlobalInstance).SetClipboard(await getClipboardtext(swPinyin.IsChecked, swTrans.IsChecked));
                    CustomControls.PELMETRAToast.Show("Copied to clipboard");
					Logger.LogMessage("Export Sentences to clipboard");
				};
			}

            // Add order sets the on-screen order: both checkboxes above the clipboard, txt and csv
            // buttons.
            content.Children.Add(swPinyin);
            content.Children.Add(swTrans);
            content.Children.Add(btClip);
            content.Children.Add(btTxt);
            content.Children.Add(btCsv);

            Init(content);
        }
    }
}
