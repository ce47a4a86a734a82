/*
 * Lets the user pick one chunk of the current Annotation.Sentences to read, splitting them into
 * consecutive ranges of Settings.MaxSentencesPerText sentences. The constructor fills Indices and
 * the picker in step, so picker position i maps to Indices[i]. Selection changes refresh a preview
 * label. Continue saves that preview text as a SavedText and opens TextPage.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.TextPageAndHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace TorlaDex.UI.MainPageAndHelpers
{
    public class TextSplitterPage : PELMETRAContentPage
    {
        private string TextName { get; }

        private Picker pSents = new Picker();
        private PELMETRAButton btnContinue = new PELMETRAButton("Continue", false) { Large = true };
        private Label lblText = new Label();

        /// <summary>
        /// Inclusive, zero-based first and last sentence index for each picker entry.
        /// </summary>
        List<Tuple<int, int>> Indices { get; } = new List<Tuple<int, int>>();

        public TextSplitterPage(string name) : base(true) {

            Title = name;
            TextName = name;

            var sl = new StackLayout();
            var msg = "We've split this text into multiple parts to make it more manageable. Which part would you like to read?";
            if (!Licensing.HasFileReaderModule)
                msg += "\r\nNote: The free version allows you to read the first part of this file; you will need to purchase the \"file-reader-module\" or premium bundle to read the rest.";

            sl.AddChild(new Label() { Text = msg });

            int sentPerIndex = Settings.MaxSentencesPerText;
            for (int i = 0; i < Annotation.Sentences.Length; i += sentPerIndex)
            {
                // The last range is cut at the final sentence. With 25 sentences and 10 per part,
                // the ranges are 0-9, 10-19 and 20-24, and the last is shown as "Sentences from 21
                // to 25".
                int lastSent = i + sentPerIndex >= Annotation.Sentences.Length ?
                    Annotation.Sentences.Length - 1 : i + sentPerIndex - 1;

                Indices.Add(Tuple.Create(i, lastSent));
                pSents.Items.Add(String.Format("Sentences from {0} to {1}",
                    i + 1, lastSent + 1));
            }

            // Subscribing before setting index 0 fills the preview during construction.
            pSents.SelectedIndexChanged += PSents_SelectedIndexChanged;
            pSents.SelectedIndex = 0;

            sl.AddChild(pSents);

            btnContinue.Clicked += BtnContinue_Clicked;
            sl.AddChild(btnContinue);

            sl.AddChild(new Label() { Text = "Here's the text you will read:" });
            sl.AddChild(new ScrollView()
            {
                Content = lblText
            });

            Content = sl;
        }

        private void PSents_SelectedIndexChanged(object sender, EventArgs e)
        {
            lblText.Text = GetText();
        }

        /// <summary>
        /// Joins the selected range's sentences with no separator; any exception is logged and an
        /// empty string is returned instead.
        /// </summary>
        private string GetText()
        {
            string res = "";
            try
            {
                int firstsent = Indices[pSents.SelectedIndex].Item1;
                int lastsent = Indices[pSents.SelectedIndex].Item2;

                var sb = new StringBuilder();
                for (int i = firstsent; i <= lastsent; i++)
                {
                    sb.Append(Annotation.Sentences[i]);
                }

                res = sb.ToString();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "GetText");
                res = "";
            }

            return res;
        }

        private async void BtnContinue_Clicked(object sender, EventArgs e)
        {
            // The first part is always allowed; later parts need the file-reader module or the
            // free period.
            if (pSents.SelectedIndex > 0)
                if ((! await CheckIfHasModuleAndShowMsgIfNot(Modules.FileReader)) && (!Licensing.IsInFreePeriod))
                    return;

            int firstsent = Indices[pSents.SelectedIndex].Item1;
            int lastsent = Indices[pSents.SelectedIndex].Item2;

            // The saved name gets the one-based range, for example " S21-25". The content is the
            // preview label's text, so it relies on the selection handler having run for the
            // current selection.
            Annotation.SavedText = await SavedText.GetExistingOrCreateNew(TextName + 
                string.Format(" S{0}-{1}", firstsent + 1, lastsent + 1), lblText.Text);

            await Navigation.PushAsync(new TextPage());
        }
    }
}
