/*
 * Image-only button without border or margin, whose width follows the large- or small-screen
 * button height.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRABorderlessImageButton : PELMETRAButton
    {
        public PELMETRABorderlessImageButton(string img) : base(false, false, true)
        {
            WidthRequest = Settings.IsLargeScreenTmp ? 50 : 36;
            HeightRequest = 11;
            Image = (FileImageSource)img;
            Margin = 0;
        }
    }
}
