/*
 * White label that calls SetMargin(12); the text constructor applies this styling before setting
 * the text.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRASettingsLabel : PELMETRALabel
    {
        public PELMETRASettingsLabel() : base()
        {
            TextColor = Color.White;
            this.SetMargin(12);
        }
        public PELMETRASettingsLabel(string text) : this()
        {
            Text = text;
        }
    }
}
