
/*
 * Text button whose border and text are black outside dark mode and white inside it.
 */
namespace TorlaDex.UI.CustomControls
{
    public class PELMETRABlackWhiteButton : PELMETRAButton
    {
        public PELMETRABlackWhiteButton(string text, bool large = true) : base(text)
        {
            Large = large;
            DarkStyle = !Settings.DarkMode;
        }
    }
}
