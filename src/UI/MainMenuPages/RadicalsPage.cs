/*
 * Shows the app's list of character components as text and lets the user export or share it. The
 * constructor formats Globals.CharAnalysis.Radicals4Display as one line per entry and puts that
 * text under an explanatory label in a scrolling layout. On Android it appends an exporter control
 * offering the text, a TXT export and a CSV export. On other platforms it adds a share menu item
 * holding the same text. Both exports are built from Globals.CharAnalysis.Radicals, not from the
 * display list.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Essentials;

using TorlaDex.UI.CustomControls;
using TorlaDex.Model;

using XLabs.Forms.Controls;
using System.Text;

namespace TorlaDex.UI.MainMenuPages
{
    public class RadicalsPage : PELMETRAContentPage
    {
        public RadicalsPage() : base(true)
        {
            Title = "Character Components";

            StringBuilder sb = new StringBuilder();
            foreach (var n in Globals.CharAnalysis.Radicals4Display)
            {
                // Item1 is padded to five characters before two tabs and Item2, so a one-character
                // Item1 gets four trailing spaces.
                sb.AppendLine(n.Item1.PadRight(5, ' ') + "\t\t" + n.Item2);
            }

            StackLayout slContent = new StackLayout();

            string msg = "Breakdown of characters into components is loosely based on the Kangxi list of radicals, however the list has been edited to fit the purpose of breaking down characters into their most basic components. Here is a complete list of the radicals used by this app: \r\n";

            if (Globals.OnAndriod)
            {
                msg += "(This list applies only to simplified characters. Breakdown of traditional characters is currently not available.)\r\n";
            }

            slContent.Children.Add(new PELMETRALabel()
            {
                Text = msg + sb.ToString()
            });

            Action actionExport = async () =>
            {

                // Each radical key fills Key, KeySimpl and KeyTrad, and the first tuple item of
                // its value becomes the definition.
                await ExportVocab.Export(
                    Globals.CharAnalysis.Radicals.Select(n => new DictEntry() { Key = n.Key, KeySimpl = n.Key, KeyTrad = n.Key, Definition = n.Value.Item1 }).ToList(),
                    ExportTypes.Txt, this);
            };
            Action actionCSV = async () =>
            {
                // Uses the same mapping as the TXT export, but Pinyin and Tones are set explicitly
                // to empty strings.
                await ExportVocab.Export(
                    Globals.CharAnalysis.Radicals.Select(n => new DictEntry() { Key = n.Key, KeySimpl = n.Key, KeyTrad = n.Key, Pinyin = "", Tones = "", Definition = n.Value.Item1 }).ToList(),
                    ExportTypes.Csv, this);
            };

            slContent.Margin = DEFAULT_PAGE_MARGIN;
            ScrollView main = new ScrollView()
            {
                Content = slContent,
                BackgroundColor = Settings.BackgroundColor
            };

            if (Globals.OnAndriod)
            {
                // The exporter receives the page, a function that returns the built text, both
                // export actions and the scroll view's ScrollToAsync.
                slContent.Children.Add(
                    PELMETRAExporter.Get(this,
                    async () => sb.ToString(),
                    actionExport, actionCSV, main.ScrollToAsync));
            }
            else
            {
                SetMenuItems(new PELMETRAMenuItem[]
                {
                    new PELMETRAMenuItem.PELMETRAShareMenuItem(sb.ToString()),
                });
            }

            Content = main;

            Logger.LogMessage("RadicalsPage opened");
        }

    }
}
