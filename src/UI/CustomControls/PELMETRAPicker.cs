/*
 * The app's picker; the Android side draws it with its own renderer.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAPicker : Picker
    {
    }
}
