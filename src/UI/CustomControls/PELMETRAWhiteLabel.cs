/*
 * Label with white text; the text constructor chains here, so the color is always set.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAWhiteLabel : PELMETRALabel
    {
        public PELMETRAWhiteLabel() : base()
        {
            TextColor = Color.White;
        }


        public PELMETRAWhiteLabel(string text) : this()
        {
            Text = text;
        }
    }
}
