/*
 * Slider holding whole numbers: each change is rounded and written back, and Value returns the
 * rounded integer.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAIntegerSlider : Slider
    {
        public PELMETRAIntegerSlider() : base()
        {
            ValueChanged += PELMETRAIntegerSlider_ValueChanged;
        }

        private void PELMETRAIntegerSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The check stops the write-back's own ValueChanged from writing again; 2.6 becomes 3.
            if (base.Value != System.Math.Round(e.NewValue))
                base.Value = System.Math.Round(e.NewValue);
        }
        public new int Value
        { 
            get
            {
                return (int)System.Math.Round(base.Value);
            }
            set
            {
                base.Value = value;
            }
        }
    }
}
