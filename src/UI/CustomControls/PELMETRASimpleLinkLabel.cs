/*
 * Underlined link text: a tap opens the web address or runs the action. The link colour is light
 * blue on a dark background and blue otherwise; it follows dark mode until OnDarkBackground is set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRASimpleLinkLabel : Label
    {
        public bool OnDarkBackground
        {
            set { TextColor = value ? Color.LightBlue : Color.Blue; }
        }

        public PELMETRASimpleLinkLabel(Uri uri) : this(uri.OriginalString, uri)
        {
        }

        public PELMETRASimpleLinkLabel(string text, Uri uri) : this(text, () => Device.OpenUri(uri))
        {
        }

        public PELMETRASimpleLinkLabel(string text, Func<Task> onTap) : this(text, new Action(async () => await onTap()))
        {
        }

        public PELMETRASimpleLinkLabel(string text, Action onTap)
        {
            Text = text;
            TextDecorations = TextDecorations.Underline;
            OnDarkBackground = Settings.DarkMode;
            GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(onTap) });
        }
    }
}
