/*
 * Lets the user paste a list of words and records each of their characters as known. The
 * constructor builds a scrollable layout holding the list checkbox, an editor, its hint label and
 * a Save button. The checkbox shows or hides the editor and hint, and typing in the editor ticks
 * the checkbox. Clicking Save keeps the first token of each line of the editor text, passes every
 * character of those tokens to Settings.AddKnownChar, shows how many were added and then leaves
 * the page.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using System;
using Xamarin.Forms;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace TorlaDex.UI.MainMenuPages
{
    public class AddKnownWordPage : PELMETRAContentPage
    {
        private bool InitialSetup { get; }
        bool buttonPushed;
        public Label lblChar = new Label() { FontSize = 30 };

        private Slider sliChars = new Slider(){ Minimum = 0, Maximum = 2500 };

        Button btnContinue = new Button() { Text = "Save" };
        Picker pType = new Picker();
        StackLayout slPicker = new StackLayout();
        Picker pHSK = new Picker();
        CheckBox chkByFrequency = new CheckBox()
        {
            DefaultText = "I know the most frequent characters up to...",
            Checked = true
        };
        CheckBox chkByHSK = new CheckBox()
        {
            DefaultText = "I know the words up to ",
        };
        CheckBox chkFromList = new CheckBox()
        {
            DefaultText = "I have a list of words I know",
        };
        Editor eCharlist = new Editor()
        {
            IsVisible = false
        };
        Label lblList = new Label()
        {
            Text = "If you have a list of words you know, paste it in the box below. " +
                    "Each line must contain one word at the beginning of the line, followed by a space, tab or nothing. Anything else in the line will be ignored.",
            IsVisible = false
        };

        public AddKnownWordPage() : base(false)
        {

            //  Content page base settings.
            StackLayout rootLayout = new StackLayout();

            // HSK levels
            for (int i = 1; i <= 6; i++)
            {
                pHSK.Items.Add($"HSK Level {i}");
            }
            pHSK.SelectedIndex = 0;
            // Choosing a level also ticks the HSK checkbox.
            pHSK.SelectedIndexChanged += (o, e) =>
            {
                chkByHSK.Checked = true;
            };

            StackLayout slH = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };


            eCharlist.HeightRequest = 100;
            // Any edit ticks the list checkbox, whose CheckedChanged handler then keeps the editor
            // and hint shown.
            eCharlist.TextChanged += (o, e) =>
            {
                chkFromList.Checked = true;
            };
            rootLayout.Children.Add(chkFromList);
            rootLayout.Children.Add(eCharlist);
            chkFromList.CheckedChanged += (o, e) =>
            {
                // The chained assignment gives the hint label and the editor the same visibility
                // as the checkbox state.
                lblList.IsVisible = eCharlist.IsVisible = chkFromList.Checked;
            };
            rootLayout.Children.Add(lblList);

            rootLayout.Children.Add(btnContinue);
            btnContinue.Clicked += BtnContinue_Clicked;

            Content = new ScrollView()
            {
                Content = rootLayout
            };

            Logger.LogMessage("AddKnownWordPage opened");
        }

        private async void BtnContinue_Clicked(object sender, EventArgs e)
        {
            // Disabled first so repeated taps cannot start a second save while the awaits below
            // run. It is re-enabled only when there is nothing to save, because the other path
            // pops the page.
            btnContinue.IsEnabled = false;
            
            string s = "";
            

            // Do we have a list of chars to add to known list?
            if(!string.IsNullOrWhiteSpace(eCharlist.Text))
            {
                // Windows line endings are turned into \n before splitting, so no stray \r is left
                // at the end of a token.
                foreach (var l in eCharlist.Text.Replace("\r\n", "\n").Split('\n'))
                {
                   

                    // Only the text before the first space or tab is kept, so the lines
                    // "你好\tnihao" and "学 xue" give s = "你好学". An empty line adds nothing.
                    var ls = l.Split(new char[] { ' ', '\t' });
                    s += ls[0];

                }

                // Add to known list
                int cntAdded = 0;
                // Words are broken into single characters here, so each character is added on its
                // own. cntAdded counts only the calls that return true, so the toast can report
                // fewer than s.Length.
                foreach (char c in s.ToCharArray())
                {
                    if (await Settings.AddKnownChar(c, true))
                        cntAdded++;
                }
                PELMETRAToast.Show(string.Format("{0} characters added to known list", cntAdded), false);

                await Navigation.PopAsync();
            }
            else
            {
                btnContinue.IsEnabled = true;
            }
        }
    }
}
