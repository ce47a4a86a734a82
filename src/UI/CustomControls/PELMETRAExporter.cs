/*
 * The export section of the vocabulary pages: an accordion with a button that copies the text from
 * shareFunc to the clipboard and buttons that run the .txt and the .csv export. A button appears
 * only where its function is given. scrollFunc scrolls the opened section into view.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public static class PELMETRAExporter
    {
        public static View Get(PELMETRAContentPage page, Func<Task<string>> shareFunc, Action txtExport, Action csvExport,
            Func<Element, ScrollToPosition, bool, Task> scrollFunc = null)
        {
            StackLayout content = new StackLayout();

            if (shareFunc != null)
            {
                var btClip = GetButton("Copy to clipboard");
                btClip.Clicked += async (o, e) =>
                {
                    try
                    {
                        ClipboardService.SetClipboard(await shareFunc());
                        PELMETRAToast.Show("Copied to clipboard");
                    }
                    catch (Exception ex)
                    {
                        await page.ShowErrorMessage(ex);
                    }
                };
                content.Children.Add(btClip);
            }
            if (txtExport != null)
            {
                var btTxt = GetButton("Export to .txt");
                btTxt.Clicked += (o, e) => txtExport();
                content.Children.Add(btTxt);
            }
            if (csvExport != null)
            {
                var btCsv = GetButton("Export to .csv (for Anki)");
                btCsv.Clicked += (o, e) => csvExport();
                content.Children.Add(btCsv);
            }

            return new PELMETRAAccordion(content, "Export", false, false, scrollFunc);
        }

        private static PELMETRAButton GetButton(string text)
        {
            return new PELMETRAButton(false, true)
            {
                Text = text,
                DSStyle = false,
                Large = true,
                BackgroundColor = Color.Black,
            };
        }
    }
}
