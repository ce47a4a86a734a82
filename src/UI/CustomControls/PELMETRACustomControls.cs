/*
 * Builds reusable Xamarin.Forms controls: a grid-laid picker with an optional caption and info
 * icon, answer buttons that choose their tap colour from whether the answer is right, a framed
 * image button with a timed highlight, a tappable known/not-known check icon, and a bordered
 * multi-line label button. The multi-line button runs its own tap cycle. A tap is dropped while
 * the button is disabled or pseudo-disabled. Otherwise the button paints ClickedColor, raises
 * PELMETRAClicked, runs PELMETRACommand and may restore its colour after a delay. Its hidden
 * BackgroundColor and IsEnabled properties keep the resting colour apart from the painted one, so
 * a temporary colour can always be undone.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TorlaDex.Model.Annotator;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using Label = Xamarin.Forms.Label;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAExtendedPicker : PELMETRAGrid
    {
        public PELMETRAPicker pMain { get; } = new PELMETRAPicker();

        /// <summary>
        /// Columns are appended left to right only as needed, and each child is passed the index of
        /// the column just added. With both label and info, the picker sits at index 1 and the info
        /// icon at 2. With neither, the picker alone takes index 0 with a star width.
        /// </summary>
        public PELMETRAExtendedPicker(System.Collections.Generic.List<string> items, string label = "", string info = "", int selIndex = 0, PELMETRAContentPage parentPage = null, Action<int> onSelIndexChanged = null)
        {
            this.HorizontalOptions = LayoutOptions.StartAndExpand;
            if (!string.IsNullOrEmpty(label))
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                label = Trans.GUIString(label);
                this.AddChild(new Label { Text = label, TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 0);
            }
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            this.AddChild(this.pMain, ColumnDefinitions.Count - 1);
            this.pMain.ItemsSource = items;
            this.pMain.SelectedIndex = selIndex;

            if (!string.IsNullOrEmpty(info))
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                info = Trans.GUIString(info);
                this.AddChild(new PELMETRAInfoButton("Info", info, parentPage) { VerticalOptions = LayoutOptions.Center }, ColumnDefinitions.Count - 1);
            }

            // The handler is attached only after ItemsSource and SelectedIndex are set, so the
            // initial selIndex never reaches onSelIndexChanged. Later changes pass the new index,
            // which is -1 when nothing is selected.
            if(onSelIndexChanged != null)
            {
                this.pMain.SelectedIndexChanged += (o, e) => { onSelIndexChanged(this.pMain.SelectedIndex); };
            }
        }

        /// <summary>
        /// Reads and writes go straight to pMain, so setting a different value raises
        /// SelectedIndexChanged and with it the constructor's callback, when one was given.
        /// </summary>
        public int SelIndex
        {
            get
            {
                return this.pMain.SelectedIndex;
            }
            set
            {
                this.pMain.SelectedIndex = value;
            }
        }
    }

    class PELMETRAFlashcardButton : PELMETRAButton
    {
        /// <summary>
        /// Runs the text constructor first, then replaces its grey ClickedColor with green for a
        /// correct answer or red for a wrong one.
        /// </summary>
        public PELMETRAFlashcardButton(string text, bool isCorrect) : this(text)
        {
            ClickedColor = isCorrect ? Color.Green : Color.Red;            
        }

        public PELMETRAFlashcardButton(string text) : base()
        {
            Text = text;
            AutoDisable = true;
            AutoReEnable = false;
            ClickedColor = Color.Gray;
        }

        protected PELMETRAFlashcardButton() : base() { }
    }

    class PELMETRAMatchButton : PELMETRAButton
    {
        bool? _isCorrect = null;
        bool _answeredCorrectly = false;
        public bool? IsCorrect
        {
            get
            {
                return _isCorrect;
            }

            // Each state sets ClickedColor and the auto-disable flags together. Null gives grey,
            // true gives green, and false gives red. False is the only case that turns
            // AutoReEnable on.
            set
            {
                _isCorrect = value;
                if (value == null)
                {
                    ClickedColor = Color.Gray;
                    AutoDisable = true;
                    AutoReEnable = false;
                }
                else if (_isCorrect.Value)
                {
                    ClickedColor = Color.Green;
                    AutoDisable = true;
                    AutoReEnable = false;
                }
                else
                {
                    ClickedColor = Color.Red;
                    AutoDisable = true;
                    AutoReEnable = true;
                }
            }
        }

        public bool AnsweredCorrectly
        {
            get
            {
                return _answeredCorrectly;
            }
            // True disables the button and paints it green. False paints it red but does not touch
            // IsEnabled.
            set
            {
                _answeredCorrectly = value;
                if (value)
                {
                    IsEnabled = false;
                    BackgroundColor = Color.Green;
                }
                else
                {
                    BackgroundColor = Color.Red;
                }
            }
        }

        public int CorrectIndex { get; set; } = 0;

        /// <summary>
        /// IsCorrect is assigned after the text constructor has run, so its setter overrides the
        /// grey defaults set there.
        /// </summary>
        public PELMETRAMatchButton(string text, bool isCorrect) : this(text)
        {
            IsCorrect = isCorrect;
        }

        public PELMETRAMatchButton(string text) : base()
        {
            Text = text;
            AutoDisable = true;
            AutoReEnable = false;
            ClickedColor = Color.Gray;
            IsEnabledDontFuckAroundWithColors = true;
        }

        // Reset button with bool unknown
        public void Reset()
        {
            this.IsEnabled = true;
            this.IsPseudoDisabled = false;
            // Setting null also puts ClickedColor back to grey before the stored original
            // background is repainted.
            this.IsCorrect = null;
            this.BackgroundColor = this.OriginalBGColor;
        }
    }

    public class PELMETRAFrame : Frame // PELMETRA image button
    {
        /// <summary>
        /// Wraps an image, and an optional label after it, in a rounded frame 32 high. Its tap
        /// handler draws a border, awaits onTap and then schedules the highlight to be cleared.
        /// </summary>
        public static Frame GetImgButton(CachedImage img, Label lbl, Func<Task> onTap)
        {
            var f = new Frame
            {
                BackgroundColor = Settings.BackgroundLightGray, // works better for translate Frame; works well normally too actually
                HeightRequest = 32,
                
                Padding = new Thickness(1, 0, 3, 0),

                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    Children = { img }
                },

                CornerRadius = 10
            };

            if (lbl != null)
                (f.Content as StackLayout).Children.Add(lbl);

            f.SetTapRecognizer(async () =>
            {
                f.BorderColor = Settings.TextColor;

                var sw = new Stopwatch();
                sw.Start();
                await onTap();
                sw.Stop();
                // The highlight lasts at least 300 ms in total. If onTap takes 120 ms, the reset
                // runs 180 ms later; if it takes 450 ms, the reset is scheduled with 0.
                int duration = Math.Max(0, 300 - (int)sw.ElapsedMilliseconds);

                Globals.StartDelayed(() =>
                {
                    // Border and background both go back to the light grey the frame was created
                    // with.
                    f.BorderColor = Settings.BackgroundLightGray;
                    f.BackgroundColor = Settings.BackgroundLightGray;
                }, duration);
            });

            return f;
        }
    }

    public class PELMETRAInfoButton : Image
    {
        public PELMETRAInfoButton(string infoText, Page parent) : this("Info", infoText, parent) { }

        /// <summary>
        /// Shows a 32 by 32 info image. A tap opens an alert on parent with the given header, the
        /// text and a single OK button, and the alert is not awaited. The shorter constructor uses
        /// "Info" as the header.
        /// </summary>
        public PELMETRAInfoButton(string header, string infoText, Page parent)
        {
            this.HeightRequest = this.WidthRequest = 32;
            this.Source = "mm_info.png";

            this.SetTapRecognizer(() =>
            {
                (parent ?? Application.Current?.MainPage)?.DisplayAlert(header, infoText, "OK");
                return;
            });
        }
    }
    /// <summary>
    /// Check icon in one 32-wide column. A tap flips IsKnown, clears the linked star when the item
    /// becomes known, then reports the new state with KeyTrad, KeySimpl and Sentence to the
    /// callback.
    /// </summary>
    public class PELMETRAKnownIcon : Grid
    {
        public enum KnownStates { NotKnown, Known, Invisible }

        KnownStates _state = KnownStates.NotKnown;
        public KnownStates KnownState
        {
            get
            {
                return _state;
            }
            // NotKnown and Known go through IsKnown, so the checked or unchecked image is chosen
            // there. Invisible only swaps in the empty image and leaves IsKnown unchanged, so the
            // stored flag and the shown image can differ.
            set
            {
                if(value == KnownStates.NotKnown)
                {
                    this.IsKnown = false;
                    this.IsVisible = true;
                }
                else if(value == KnownStates.Known)
                {
                    this.IsKnown = true;
                    this.IsVisible = true;
                }
                else if(value == KnownStates.Invisible)
                {
                    this.IsVisible = true;
                    this.IconImage.Source = "empty32x32.png";
                }

                this._state = value;
            }
        }

        bool known = false;
        public bool IsKnown {
            get
            {
                return known;
            }
            // The image is taken from the current CheckedIcon or UncheckedIcon name. Changing
            // those names later does not repaint until IsKnown is set again.
            set
            {
                if (value)
                {
                    this.IconImage.Source = CheckedIcon;
                }
                else
                {
                    this.IconImage.Source = UncheckedIcon;
                }
                known = value;
            }
        }

        public string KeyTrad { get; set; }
        public string KeySimpl { get; set; }
        public string Sentence { get; set; }
        public PELMETRAStarIcon Compliment { get; set; }

        Func<bool, string, string, string, Task> OnSetKnown { get; set; }

        public CachedImage IconImage { get; set; } = new CachedImage();

        public string CheckedIcon { get; set; } = "check_green.png";
        public string UncheckedIcon { get; set; } = "check_grey.png";

        public PELMETRAKnownIcon(bool known, Func<bool, string, string, string, Task> onSetKnown = null)
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = 32 });

            this.IconImage = new FFImageLoading.Forms.CachedImage();
            this.AddChild(this.IconImage);
            this.IsKnown = known;

            this.OnSetKnown = onSetKnown;

            var tgr = new TapGestureRecognizer();
            tgr.Command = new Command(async () =>
            {
                this.HeightRequest = this.Height; // For dynamically updating heights of containing views...
                IsKnown = !IsKnown;

                // For Phrases page specifically; i.e. can't be known and compliment
                if (Compliment != null && IsKnown) // i.e. set to true
                {
                    Compliment.IsStarred = false;
                }

                // Awaited after the icon and star are updated, so the callback receives the new
                // value. With no callback, a tap only changes the display.
                if (OnSetKnown != null)
                    await OnSetKnown(IsKnown, KeyTrad, KeySimpl, Sentence);
            });
            this.IconImage.GestureRecognizers.Add(tgr);
            
        }

        /// <summary>
        /// Lets the icon be bound directly to a bool or to a KnownStates value. The exact runtime
        /// type is compared, so a null or any other context leaves the state untouched.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext?.GetType() == typeof(bool))
            {
                this.IsKnown = (bool)this.BindingContext;
            }
            if (this.BindingContext?.GetType() == typeof(KnownStates))
            {
                this.KnownState = (KnownStates)this.BindingContext;
            }
        }
    }
    public class PELMETRAListView : ListView
    {
        public PELMETRAListView()
        {
            // Stops extra separator from drawing at end of iOS ListView
            if(Globals.OnIOS && Footer == null)
            {
                this.Footer = string.Empty;
            }
        }
    }
    /// <summary>
    /// Stacks a centred 32 by 32 icon over a centred white caption on the DS_BLUE background, each
    /// in its own auto-height row.
    /// </summary>
    public class PELMETRAMenuImageButton : Grid
    {
        public PELMETRAMenuImageButton(string text, string iconFile)
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            BackgroundColor = Globals.DS_BLUE;

            var icon = new FFImageLoading.Forms.CachedImage
            {
                Source = iconFile,
                HeightRequest = 32,
                WidthRequest = 32,
                HorizontalOptions = LayoutOptions.Center
            };

            this.AddChild(icon, 0);


            this.AddChild(new Label
            {
                TextColor = Color.White,
                Text = text,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 1);
        }
    }
    /// <summary>
    /// Frame holding a centred label that acts as a button. The frame colour shows its state: the
    /// resting colour is kept in _originalBGColor, and ClickedColor is painted while the button is
    /// disabled or just tapped.
    /// </summary>
    public class PELMETRAMultiLineButton : Frame
    {
        public Command PELMETRACommand;
        public Label lblContent = new Label();
        protected const int HEIGHT_SMALL_SCREEN = 36, HEIGHT_LARGE_SCREEN = 50;
        /// <summary>
        /// Counts resizes made from the label's size, so only the first positive measurement
        /// changes the frame height.
        /// </summary>
        private int heightSet = 0;

        public int AutoDisableReEnableIntervalMS { get; set; } = 300;
        public bool AutoDisable { get; set; } = false;
        public bool AutoReEnable { get; set; } = false;

        public object Tag { get; set; }
        public string Text { 
            get
            {
                return lblContent.Text;
            }
            set
            {
                lblContent.Text = value;
            } 
        }

        Color _originalBGColor = Color.Transparent;
        bool _large = false;
        bool _dsStyle = false;
        protected bool IsPseudoDisabled { get; set; } = false;
        /// <summary>
        /// When true, the IsEnabled setter stores the value without repainting the background.
        /// </summary>
        protected bool IsEnabledDontFuckAroundWithColors = false;
        
        public event EventHandler PELMETRAClicked;
        public PELMETRAMultiLineButton(bool darkStyle = false, bool drawBorder = true)
        {
            this.Content = lblContent;
            // 150 is only a starting height; LblContent_SizeChanged replaces it once the label has
            // been measured.
            this.HeightRequest = 150;
            // The outline colour doubles as the text colour: black for the dark style and white
            // otherwise.
            this.OutlineColor = darkStyle ? Color.Black : Color.White;
            this.BackgroundColor = Color.Transparent;
            lblContent.TextColor = this.OutlineColor;
            lblContent.FontSize = 20;
            lblContent.VerticalOptions = LayoutOptions.Center;
            lblContent.HorizontalOptions = LayoutOptions.Center;
            lblContent.VerticalTextAlignment = TextAlignment.Center;
            lblContent.HorizontalTextAlignment = TextAlignment.Center;

            // Props
            this.AutoDisable = true;
            // These override the false property defaults. By default, a multi-line button paints
            // ClickedColor on tap and restores itself after AutoDisableReEnableIntervalMS.
            this.AutoReEnable = true;

            // TGR
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Command = new Command(() =>
            {
                this.OnClicked();
            });
            this.GestureRecognizers.Add(tgr);

            Padding = 0;
            Margin = new Thickness(0,0);

            lblContent.SizeChanged += LblContent_SizeChanged;
            lblContent.Margin = new Thickness(0, 0);

            // drawBorder only decides the corner radius of 25; the outline colour is set either
            // way.
            if (drawBorder)
            {
                this.CornerRadius = 25;
            }
        }

        private void LblContent_SizeChanged(object sender, EventArgs e)
        {
            // Need to do this for Android, content height not yet set; just occasionally a little too high or low; this appears to work
            if (lblContent.Height > 0 && heightSet <= 0)
            {
                // For example, a label measured at 40 units high makes the frame 50 high, leaving
                // 10 units of slack around the centred text.
                this.HeightRequest = lblContent.Height + 10;
                heightSet++;
            }
        }

        /// <summary>
        /// Hides Frame.BackgroundColor. The getter returns the remembered resting colour rather
        /// than what is painted, and the setter both remembers and paints. Temporary colours must
        /// therefore go through SetBaseBackgroundColor to stay undoable.
        /// </summary>
        public new Color BackgroundColor
        {
            get
            {
                return _originalBGColor;
            }
            set
            {
                _originalBGColor = value;
                SetBaseBackgroundColor(value); // Needed to render very first button on ios
            }
        }

        public void SetBaseBackgroundColor(Color col)
        {
            // The assignment is handed to ThreadHelper.DoOnMainThread and writes the real Frame
            // colour without touching _originalBGColor.
            ThreadHelper.DoOnMainThread(() =>
            {
                base.BackgroundColor = col;
            });
            return;
        }

        public Color ClickedColor { get; set; } = Color.Gray;

        public bool Large
        {
            get
            {
                return this._large;
            }
            set
            {
                this._large = value;
            }
        }

        public bool DSStyle
        {
            get
            {
                return this._dsStyle;
            }
            set
            {
                this._dsStyle = value;
                if (value)
                {
                    // Goes through the hidden setter, so DS_BLUE becomes the resting colour that
                    // later restores return to. Setting false changes nothing.
                    BackgroundColor = Globals.DS_BLUE;
                    lblContent.TextColor = Color.White;
                }
            }
        }

        public PELMETRAMultiLineButton(string text, bool darkStyle = false) : this(darkStyle)
        {
            lblContent.Text = text;
        }

        private void OnClicked()
        {
            // If the button is currently disabled, then do not process any tap actions
            if (this.BackgroundColor == ClickedColor) // Disabled
                return;

            // If the button is pseudo-disabled, then do not cause further Clicked events to be fired
            if (IsPseudoDisabled || !IsEnabled)
                return;

            // Painting through SetBaseBackgroundColor keeps _originalBGColor intact for the
            // delayed restore. IsPseudoDisabled then blocks further taps until that restore runs.
            if (this.AutoDisable == true)
            {
                SetBaseBackgroundColor(ClickedColor);
                IsPseudoDisabled = true;
            }

            // The event is raised before the command, and both run while the button is still
            // pseudo-disabled.
            PELMETRAClicked?.Invoke(this, new EventArgs());
            PELMETRACommand?.Execute(null);

            if (this.AutoReEnable)
            {
                // Runs after AutoDisableReEnableIntervalMS, 300 ms by default. It always clears
                // the pseudo-disable but repaints only if the button is still enabled, so a button
                // disabled during the handlers keeps ClickedColor.
                Globals.StartDelayed(() =>
                {
                    IsPseudoDisabled = false;
                    if(IsEnabled)
                        this.BackgroundColor = _originalBGColor;
                }, AutoDisableReEnableIntervalMS);
            }
        }

        bool _isEnabled = true;
        public new bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            // Hides View.IsEnabled and records the value only in _isEnabled, which OnClicked
            // reads; the underlying view's IsEnabled is never changed. Unless the colour flag is
            // set, enabling repaints the resting colour except while pseudo-disabled, and
            // disabling paints ClickedColor.
            set
            {
                if (!IsEnabledDontFuckAroundWithColors)
                {
                    ThreadHelper.DoOnMainThread(() =>
                    {
                        if (value == true && !IsPseudoDisabled)
                        {
                            SetBaseBackgroundColor(_originalBGColor);
                        }
                        else
                        {
                            SetBaseBackgroundColor(ClickedColor);
                        }
                    });
                }
                _isEnabled = value;
            }
        }
    }
}
