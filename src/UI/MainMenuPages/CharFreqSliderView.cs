/*
 * Shows a slider over a character frequency list, traditional or simplified as chosen at
 * construction. Above the slider, a label shows the character at the slider's position, next to a
 * phrase giving its rank. Moving the slider updates Value, and SelChars uses Value to take that
 * many characters from the start of the list.
 */
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages
{
    public class CharFreqSliderView : ContentView
    {
        private bool Traditional { get; }
        private string FreqList
        {
            get => Traditional ? Hanzi.FrequencyListTrad : Hanzi.FrequencyListSimpl;
        }

        public int Value { get; private set; }
        /// <summary>
        /// Takes the first Value characters, so when Value is 0 this is the empty string.
        /// </summary>
        public string SelChars { get { return FreqList.Substring(0, Value); } }

        public PELMETRAWhiteLabel lblChar = new PELMETRAWhiteLabel() { FontSize = 30 };
        public PELMETRAWhiteLabel lblCharFreq = new PELMETRAWhiteLabel()
        {
            VerticalOptions = LayoutOptions.Center,
        };

        /// <summary>
        /// With a maximum of 2499, the frequency list must hold at least 2500 characters, or
        /// Substring in the change handler throws.
        /// </summary>
        private PELMETRAIntegerSlider sliChars = new PELMETRAIntegerSlider { Minimum = 0, Maximum = 2499 };
        public CharFreqSliderView(bool traditional)
        {
            Traditional = traditional;
            lblChar.Text = FreqList.Substring(0, 1);

            StackLayout slChars = new StackLayout { Orientation = StackOrientation.Horizontal };
            slChars.Children.Add(lblChar);
            slChars.Children.Add(lblCharFreq);

            StackLayout parentSl = new StackLayout();
            parentSl.Children.Add(slChars);

            sliChars.Margin = new Thickness(15, 0);
            sliChars.Value = 0;

            parentSl.Children.Add(sliChars);

            Content = parentSl;
            // Subscribed last, so setting the initial value above runs no handler.
            sliChars.ValueChanged += SlChars_ValueChanged;
        }

        private void SlChars_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            int intValue = (int)e.NewValue;
            Value = intValue;
            lblChar.Text = FreqList.Substring(intValue, 1);
            // Position 3 shows the character at index 3 and the count 4, since ranks start at 1.
            // Position 0 gets the singular wording instead.
            if (intValue > 0)
            {
                lblCharFreq.SetText(" = the {i + 1} most frequent characters", (intValue + 1).ToString());
            }
            else
                lblCharFreq.Text = " = the most frequent character";
        }
    }
}
