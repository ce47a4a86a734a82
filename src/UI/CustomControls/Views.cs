/*
 * Reusable controls for a reading app, built from Xamarin.Forms views. The two percent indicators
 * draw a green filled segment and a gray remaining segment as BoxViews. They rebuild both whenever
 * the progress value changes, and again half a second after a width change. The premium label
 * reads Licensing once, when it is built, to choose its text or hide itself. The star icon swaps
 * its image on tap, then awaits an optional callback with the sentence keys. The checkbox wraps an
 * XLabs CheckBox with an optional translated label and info button in extra grid columns.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Plugin.Settings;
using TorlaDex.Model;
using Xamarin.Forms;
namespace TorlaDex.UI.CustomControls
{
    /// <summary>
    /// Horizontal progress bar that raises Tapped when touched, provided a handler was attached
    /// before a redraw ran.
    /// </summary>
    public class PELMETRAPercentIndicator : PELMETRAAbsoluteLayout
    {
        public event EventHandler Tapped;

        /// <summary>
        /// Setting CurrPct or CurrIdx redraws at once. Setting MaxIdx does not, so set MaxIdx
        /// before CurrIdx to get a correct immediate redraw.
        /// </summary>
        public double CurrPct { get { return _currPct; } set { _currPct = value; Redraw(); } } double _currPct;
        public int CurrIdx { get { return _currIdx; } set { _currIdx = value; Redraw(); } } int _currIdx;
        public int MaxIdx { get; set; }

        public double LineWidth { get; set; } = 4;
        public bool AutoRedraw { get; set; }
        public bool DarkMode { get; set; }
        public bool IndicateTextLength { get; set; }

        /// <summary>
        /// Starts at -1 so that the first positive width always schedules a redraw.
        /// </summary>
        private double oldWidth = -1;

        public PELMETRAPercentIndicator()
        {
        }

        public PELMETRAPercentIndicator(double currPct)
        {
            this.CurrPct = currPct;
        }

        public PELMETRAPercentIndicator(int currIdx, int maxIdx)
        {
            this.CurrIdx = currIdx;
            this.MaxIdx = maxIdx;
        }

        /// <summary>
        /// Rebuilds the bar from scratch each call. Any views added by other code are removed by
        /// the Clear below.
        /// </summary>
        public void Redraw()
        {
            // Width and Height are negative until the first layout, so calls from the constructors
            // draw nothing.
            if (Width < 0 || Height < 0)
                return;

            double pct = CurrPct / 100;

            // A nonzero CurrPct takes precedence. The index ratio is used only when CurrPct is 0,
            // e.g. CurrIdx 25 and MaxIdx 100 give 0.25.
            if (MaxIdx > 0 && CurrPct == 0)
                pct = (double)CurrIdx / MaxIdx;

            BackgroundColor = Xamarin.Forms.Color.Transparent;

            BoxView bv = new BoxView();
            bv.HeightRequest = LineWidth;
            bv.BackgroundColor = Xamarin.Forms.Color.Green;

            BoxView gray = new BoxView();
            gray.HeightRequest = LineWidth;
            gray.BackgroundColor = Xamarin.Forms.Color.Gray;

            double width = Width;

            // Shortens the whole bar for short texts. For example, MaxIdx 100 gives sqrt(100)/22.4
            // ≈ 0.446, so the bar spans about 45% of Width. When MaxIdx is 500 or more, the full
            // width is kept.
            if (IndicateTextLength && MaxIdx < 500)
            {
                double fact = Math.Sqrt(MaxIdx) / 22.4;
                width *= fact;
            }

            // When pct is 0 or negative, the bar shows all gray with an empty green segment.
            if (pct > 0)
            {
                bv.WidthRequest = width * pct;
                gray.WidthRequest = width * (1 - pct);
            }
            else
            {
                bv.WidthRequest = 0;
                gray.WidthRequest = width;
            }

            double vCenter = Height / 2;

            // clear before redraw
            Children.Clear();
            // Both segments are vertically centred. The gray one starts where the green one ends.
            Children.Add(bv, new Point(0, vCenter));
            // At 100% or more the gray segment is omitted, so its zero or negative width never
            // gets added.
            if (pct < 1)
                Children.Add(gray, new Point(bv.WidthRequest, vCenter));

            // The tap recognizer is attached only if Tapped has subscribers at this moment.
            if (this.Tapped != null)
            {
                this.SetTapRecognizer(() =>
                {
                    Tapped?.Invoke(this, new EventArgs());
                });
            }
        }

        /// <summary>
        /// Debounces resizing. Each new positive width starts a one-shot 500 ms timer, which
        /// returns false so it does not repeat. The timer redraws only if Width still equals that
        /// width, so intermediate sizes during a layout pass are skipped.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && oldWidth != width)
            {
                oldWidth = width;
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    if (Width == width && !redrawing)
                    {
                        redrawing = true;
                        Redraw();
                        redrawing = false;
                    }
                    return false;
                });
            }
        }

        /// <summary>
        /// Guards against Redraw running again from inside a timer callback that is already
        /// redrawing.
        /// </summary>
        bool redrawing = false;
    }

    /// <summary>
    /// Same drawing and resize logic as PELMETRAPercentIndicator on a swipeable base. It has no Tapped
    /// event and leaves the background colour untouched. Callers attach taps through
    /// SetTapRecognizer instead.
    /// </summary>
    public class PELMETRAPercentIndicatorSwipeable : PELMETRAAbsoluteSwipeableLayout
    {
        public double CurrPct { get { return _currPct; } set { _currPct = value; Redraw(); } } double _currPct;
        public int CurrIdx { get { return _currIdx; } set { _currIdx = value; Redraw(); } } int _currIdx;
        public int MaxIdx { get; set; }

        public double LineWidth { get; set; } = 3;
        public bool AutoRedraw { get; set; }
        public bool IndicateTextLength { get; set; }

        private double oldWidth = -1;

        public PELMETRAPercentIndicatorSwipeable()
        {
        }

        public PELMETRAPercentIndicatorSwipeable(double currPct)
        {
            this.CurrPct = currPct;
        }

        public PELMETRAPercentIndicatorSwipeable(int currIdx, int maxIdx)
        {
            this.CurrIdx = currIdx;
            this.MaxIdx = maxIdx;
        }

        public void Redraw()
        {
            if (Width < 0 || Height < 0)
                return;

            double pct = CurrPct / 100;

            if (MaxIdx > 0 && CurrPct == 0)
                pct = (double)CurrIdx / MaxIdx;

            BoxView bv = new BoxView();
            bv.HeightRequest = LineWidth;
            bv.BackgroundColor = Xamarin.Forms.Color.Green;

            BoxView gray = new BoxView();
            gray.HeightRequest = LineWidth;
            gray.BackgroundColor = Xamarin.Forms.Color.Gray;

            double width = Width;

            if (IndicateTextLength && MaxIdx < 500)
            {
                double fact = Math.Sqrt(MaxIdx) / 22.4;
                width *= fact;
            }

            if (pct > 0)
            {
                bv.WidthRequest = width * pct;
                gray.WidthRequest = width * (1 - pct);
            }
            else
            {
                bv.WidthRequest = 0;
                gray.WidthRequest = width;
            }

            double vCenter = Height / 2;

            // clear before redraw
            Children.Clear();
            Children.Add(bv, new Point(0, vCenter));
            if (pct < 1)
                Children.Add(gray, new Point(bv.WidthRequest, vCenter));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && oldWidth != width)
            {
                oldWidth = width;
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    if (Width == width && !redrawing)
                    {
                        redrawing = true;
                        Redraw();
                        redrawing = false;
                    }
                    return false;
                });
            }
        }

        bool redrawing = false;

        /// <summary>
        /// Public pass-through so that callers outside the class can attach a tap action to the
        /// base layout.
        /// </summary>
        public void SetTapRecognizer(Action onClick)
        {
            base.SetTapRecognizer(onClick);
        }
    }

    /// <summary>
    /// Licensing is checked once, in the constructor. If the licence or trial state changes later,
    /// the label does not update.
    /// </summary>
    public class PELMETRAPremiumFeatureLabel : Label
    {
        public PELMETRAPremiumFeatureLabel(Modules module)
        {
            var hasModule = Licensing.HasModule(module);

            if (hasModule)
            {
                // While the module is available and the trial date has not passed, the label
                // announces the trial end. After that date it hides itself completely.
                if (DateTime.Now <= Licensing.FreeUntilDate)
                    Text = "Premium feature - free trial until " + Licensing.FreeUntilString;
                else {
                    this.Text = "";
                    this.IsVisible = false;
                }
            }
            else
            {
                Text = "This is a premium feature. Please purchase the Premium Version to use it.";
           }
        }
    }

    public class PELMETRAStarIcon : Grid
    {
        public enum StarredStates { NotStarred, Starred, Invisible }

        public CachedImage IconImage { get; set; } = new CachedImage();

        /// <summary>
        /// Invisible only hides the control and leaves IsStarred as it was. Switching back to a
        /// visible state sets the image again.
        /// </summary>
        public StarredStates StarredState { get { return _state; } set { switch (value) {
                    case StarredStates.NotStarred: IsStarred = false; IsVisible = true; break;
                    case StarredStates.Starred: IsStarred = true; IsVisible = true; break;
                    case StarredStates.Invisible: IsVisible = false; break;
                } this._state = value; }  } private StarredStates _state;
        /// <summary>
        /// Builds the image file name from state and theme. For example, not starred in dark mode
        /// gives "notstarred_light.png", and starred in light mode gives "starred.png".
        /// </summary>
        public bool IsStarred { get { return _starred; } set { string s = (value ? "" : "not") + "starred" + (Settings.DarkMode ? "_light" : "") + ".png"; IconImage.Source = s; this._starred = value; } } bool _starred;

        public string KeyTrad { get; set; }
        public string KeySimpl { get; set; }
        public string Sentence { get; set; }

        /// <summary>
        /// When this icon is starred by a tap, the linked known-icon is cleared, so a sentence is
        /// not both starred and known.
        /// </summary>
        public PELMETRAKnownIcon Compliment { get; set; }

        Func<bool, string, string, string, Task> OnStarred { get; set; }

        /// <summary>
        /// Single 32-unit column holding the image. The constructor replaces the IconImage from the
        /// property initializer with the instance it adds as the child.
        /// </summary>
        public PELMETRAStarIcon(bool starred, Func<bool, string, string, string, Task> onStarred = null)
        {
            //add column definitions
            ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(32) }
            );

            // setup star icon

            IconImage = new CachedImage();

            this.AddChild(IconImage);

            IsStarred = starred;
            OnStarred = onStarred;
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Command = new Command(async () => {
                // Fixes the minimum height at its current value before the image source changes.
                MinimumHeightRequest = Height;
                IsStarred = !IsStarred;

                if(Compliment != null)
                {
                    if (IsStarred)
                        Compliment.IsKnown = false;
                }

                // The callback receives the new state after the toggle. Unstarring leaves
                // Compliment unchanged.
                if (OnStarred != null) await OnStarred(IsStarred, KeyTrad, KeySimpl, Sentence);
            });
            //add tap to image
            IconImage.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Lets a binding context of type bool or StarredStates drive the icon directly. Contexts
        /// of any other type are ignored.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext?.GetType() == typeof(bool)) IsStarred = (bool)BindingContext;
            if (BindingContext?.GetType() == typeof(StarredStates)) StarredState = (StarredStates)BindingContext;
        }
    }


    /// <summary>
    /// Columns are added left to right: the checkbox, a star-width label, and an auto-width info
    /// button.
    /// </summary>
    public class PELMETRACheckBox : PELMETRAGrid
    {
        public XLabs.Forms.Controls.CheckBox chkMain { get; } = new XLabs.Forms.Controls.CheckBox();

        public PELMETRACheckBox(string label = "", string info = "", bool @checked = false, PELMETRAContentPage parentPage = null, Action<bool> onChecked = null)
        {
            HorizontalOptions = LayoutOptions.StartAndExpand;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            this.AddChild(chkMain);

            if (!string.IsNullOrEmpty(label))
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Both label and info are passed through the GUI string translator before display.
                label = Model.Annotator.Trans.GUIString(label);
                this.AddChild(new Label { Text = label, TextColor = Xamarin.Forms.Color.White, VerticalOptions = LayoutOptions.Center }, 1);
            }

            if (!string.IsNullOrEmpty(info))
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                info = Model.Annotator.Trans.GUIString(info);
                this.AddChild(new PELMETRAInfoButton("Info", info, parentPage) { VerticalOptions = LayoutOptions.Center }, 2);
            }

            // A tap anywhere on the grid toggles the checkbox, not only on the box itself.
            this.SetTapRecognizer(() => { IsChecked = !IsChecked; });

            // The initial state is applied before any handler is attached, so constructing the
            // control never fires onChecked or Checked.
            this.IsChecked = @checked;
            // The two are exclusive. If onChecked is supplied, the Checked event is never raised.
            if (onChecked != null)
                chkMain.CheckedChanged += (o, e) => { onChecked(e.Value); };
            else
                chkMain.CheckedChanged += (o, e) => { Checked?.Invoke(o, new ToggledEventArgs(e.Value)); };
        }

        /// <summary>
        /// Convenience overload with no info button, parent page or callback. Changes are reported
        /// through Checked.
        /// </summary>
        public PELMETRACheckBox(string label, bool @checked = false)
            : this(label, "", @checked)
        {
        }

        /// <summary>
        /// Reads and writes the wrapped XLabs checkbox directly, so setting this property fires
        /// CheckedChanged like a user toggle.
        /// </summary>
        public bool IsChecked { get { return chkMain.Checked; } set { chkMain.Checked = value; } }

        public event EventHandler<ToggledEventArgs> Checked;
    }
}
