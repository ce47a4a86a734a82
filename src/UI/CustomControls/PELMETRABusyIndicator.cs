/*
 * The busy overlay of a PELMETRAContentPage: a dark layer with a spinning indicator and a message,
 * laid over the page's content grid while the page is busy and taken away by Hide. A page whose
 * content is not set yet gets the overlay as its content, which the page's own content replaces
 * once it is set. Callers may call from background tasks, so the views change on the main thread.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRABusyIndicator
    {
        private readonly PELMETRAContentPage _page;
        private readonly Grid _overlay;
        private readonly Label _label;

        public PELMETRABusyIndicator(PELMETRAContentPage page)
        {
            _page = page;

            _label = new Label()
            {
                TextColor = Color.White,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            var slBusy = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = 20,
            };
            slBusy.Children.Add(new ActivityIndicator() { IsRunning = true, Color = Color.White });
            slBusy.Children.Add(_label);

            _overlay = new Grid() { BackgroundColor = Color.FromRgba(0, 0, 0, 0.7) };
            _overlay.Children.Add(slBusy);
        }

        /// <summary>
        /// Shows the overlay with the message; without a message the text stays as it is, and the
        /// returned label lets the caller set it.
        /// </summary>
        public Label Show(string msg = null)
        {
            ThreadHelper.DoOnMainThread(() =>
            {
                if (msg != null)
                    _label.Text = msg;

                if (_overlay.Parent == null)
                {
                    if (_page.Content is Grid gContent)
                        gContent.Children.Add(_overlay);
                    else if (_page.Content == null)
                        _page.Content = _overlay;
                }
            });
            return _label;
        }

        public void ShowMsg(string msg)
        {
            Show(msg);
        }

        public void ShowProgressIndicator(string msg, int current, int total)
        {
            Show(msg + "\r\n" + current + " / " + total);
        }

        public void Hide()
        {
            ThreadHelper.DoOnMainThread(() =>
            {
                if (_overlay.Parent is Grid gContent)
                    gContent.Children.Remove(_overlay);
            });
        }
    }
}
