/*
 * Enlarged text button with the blue style, whose border turns white in dark mode.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAMainMenuButton : PELMETRAButton
    {
        public PELMETRAMainMenuButton(string text, bool styleAccordingToDarkMode = true) : base(text) 
        {
            Large = true;
            BlueStyle = true;
        }
    }
}
