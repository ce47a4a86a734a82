/*
 * A content view that holds a reference to the content page hosting it.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAContentView : ContentView
    {
        public PELMETRAContentPage ParentPage;
    }
}
