/*
 * Reusable widgets that the app's screens build from: a fixed-width icon cell, a header tab button
 * and a round image button built on PELMETRAButton, a slider that raises a second event once dragging
 * pauses, a label with translated text, menu entries with persisted header-icon flags, and a
 * collapsible section. Several controls read Model.Settings (dark mode, large screen, text colour,
 * traditional characters) only when they are built or when a property is set, so a later change to
 * a setting is not shown until that happens again. Menu items store their click handler as an
 * Action that pages invoke. The accordion swaps its child views when its header is tapped and
 * reports the new state through OnOpenClose.
 */
using TorlaDex.Model;
using Xamarin.Forms;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using TorlaDex.Model.Annotator;
using System;

namespace TorlaDex.UI.CustomControls
{
    /// <summary>
    /// A grid with one 32-unit column that holds a CachedImage. The image comes from a ready
    /// CachedImage, a source string, a named Icons value or the binding context.
    /// </summary>
    public class PELMETRALvIcon : Grid
    {
        public string _imagePath;
        public CachedImage IconImage { get; set; } = new CachedImage();
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
                // Changes the source of whichever CachedImage IconImage refers to at that moment;
                // the path is also kept as given in _imagePath.
                IconImage.Source = value;
            }
        }

        private Icons _icon;

        public enum Icons
        {
            Empty, Cancel, Edit, Remove, NotStarred, Starred
        }

        public Icons Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                string img;
                // Any value outside the enum falls through default to the blank 32x32 image. The
                // star icons use their light variant when dark mode is on at the moment Icon is
                // assigned, so toggling dark mode later leaves an existing icon unchanged until
                // Icon is set again.
                switch (_icon)
                {
                    default:
                    case Icons.Empty:
                        img = "empty32x32.png";
                        break;

                    case Icons.Cancel:
                        img = "cancel.png";
                        break;

                    case Icons.Edit:
                        img = "edit.png";
                        break;

                    case Icons.Remove:
                        img = "remove.png";
                        break;

                    case Icons.NotStarred:
                        img = Settings.DarkMode ? "notstarred_light.png" : "notstarred.png";
                        break;
                    case Icons.Starred:
                        img = Settings.DarkMode ? "starred_light.png" : "starred.png";
                        break;
                }

                IconImage.Source = img;
            }
        }

        public PELMETRALvIcon(CachedImage img)
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = 32 });
            IconImage = img;
            // The passed image itself becomes IconImage, so later ImagePath or Icon changes act on
            // the caller's instance.
            this.AddChild(img);
        }

        public PELMETRALvIcon(string imgSource)
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = 32 });
            IconImage = new CachedImage() { Source = imgSource };
            this.AddChild(IconImage);
        }

        public PELMETRALvIcon(Icons icon)
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = 32 });
            // Icon is set before AddChild, so the image already has its source when it joins the
            // grid; it acts on the CachedImage created by the property initializer.
            Icon = icon;
            this.AddChild(IconImage);
        }

        public PELMETRALvIcon()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = 32 });
            IconImage = new CachedImage();
            this.AddChild(IconImage);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Only a binding context whose exact runtime type is string is used as an image path;
            // null or any other object leaves the current image as it is.
            if (BindingContext?.GetType() == typeof(string))
            {
                ImagePath = (string)BindingContext;
            }
        }
    }

    /// <summary>
    /// Header tab button: a click marks it selected, and setting IsSelected or IsEnabled recolours
    /// it through SetBackgroundColor.
    /// </summary>
    public class PELMETRAHeaderButton : PELMETRAButton
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                SetBackgroundColor();
            }
        }

        /// <summary>
        /// Hides the base IsEnabled, so recolouring happens only when the property is set through a
        /// reference typed as PELMETRAHeaderButton; setting it through an PELMETRAButton or VisualElement
        /// reference changes the enabled state without updating the colours.
        /// </summary>
        public new bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;
                SetBackgroundColor();
            }
        }

        public PELMETRAHeaderButton(string text) : base(false, true, true)
        {
            // A click only ever sets IsSelected to true; a header becomes unselected only when a
            // caller sets IsSelected to false.
            Clicked += (object o, System.EventArgs e) => { IsSelected = true; };
            AutoDisable = false;
            AutoReEnable = false;
            if (Globals.OnIOS)
            {
                Text = "   " + text + "   "; // For some reason labels are not centered...
            }
            else
            {
                Text = text;
            }
        }

        /// <summary>
        /// The selected state takes precedence over the enabled state: a selected button is white
        /// with black text even when disabled. An unselected button has white text on a transparent
        /// background when enabled, and on ClickedColor when disabled.
        /// </summary>
        private void SetBackgroundColor()
        {
            if(IsSelected)
            {
                BackgroundColor = Color.White;
                TextColor = Color.Black;
            } 
            else
            {
                TextColor = Color.White;
                if (IsEnabled)
                {
                    BackgroundColor = Color.Transparent;
                }
                else {
                    BackgroundColor = ClickedColor;
                }
            }
        }
    }

    public class PELMETRAImageButton : PELMETRAButton
    {
        /// <summary>
        /// Makes the button a circle: width and height both take the value, and BorderRadius
        /// becomes half the height truncated to int, e.g. 36 gives radius 18 and 66.5 gives 33.
        /// </summary>
        public double RadiusRequest { get => base.WidthRequest; set { base.WidthRequest = value; base.HeightRequest = value; base.BorderRadius = (int)(base.HeightRequest / 2.0d); } }

        public PELMETRAImageButton(bool largeButton, bool drawBorder) : base(false, drawBorder, false)
        {
            // The base size is 50 on large screens and 36 otherwise. The multiplication reads
            // WidthRequest back through the getter, so a large button is 66.5 (radius 33) on a
            // large screen and 47.88 (radius 23) on a small one.
            RadiusRequest = StandardHeight;
            if (largeButton)
            {
                RadiusRequest *= 1.33;
            }
            else
            {
                RadiusRequest *= 1d;
            }
        }

        public PELMETRAImageButton(bool largeButton) : this(largeButton, true)
        {
        }

        public PELMETRAImageButton(FileImageSource img, bool largeButton = false, bool drawBorder = true) : this(largeButton, drawBorder)
        {
            // The image is assigned after the sizing constructor has already run.
            Image = img;
        }
    }

    /// <summary>
    /// Debounces value changes: every ValueChanged stamps lastChange and schedules a one-shot check
    /// 500 ms later. DelayedValueChanged fires only from a check that finds no newer change in
    /// between.
    /// </summary>
    public class PELMETRADelayedSlider : PELMETRAIntegerSlider
    {
        public event System.EventHandler DelayedValueChanged;
        private System.DateTime lastChange;

        public PELMETRADelayedSlider() : base()
        {
            ValueChanged += PELMETRADelayedSlider_ValueChanged;
            lastChange = System.DateTime.Now;
        }

        private void PELMETRADelayedSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            lastChange = System.DateTime.Now;
            // No timer is scheduled while nobody is subscribed to DelayedValueChanged, so changes
            // made before a handler attaches never produce a delayed event.
            if (DelayedValueChanged != null)
            {
                Device.StartTimer(System.TimeSpan.FromMilliseconds(500), OnChangedDelayed);
            }
        }

        private bool OnChangedDelayed()
        {
            // Example: changes at 0, 200 and 400 ms schedule checks at 500, 700 and 900 ms. The
            // first two checks see gaps of 300 ms and do nothing; the third sees a gap of 500 ms
            // and raises the event once.
            if (System.DateTime.Now - lastChange >= System.TimeSpan.FromMilliseconds(500))
            {
                DelayedValueChanged?.Invoke(this, new System.EventArgs());
            }
            // Returning false stops Device.StartTimer from repeating, so each scheduled check runs
            // once.
            return false;
        }
    }

    /// <summary>
    /// Label with a free Tag slot for callers; SetText passes a text key and its vars through
    /// Trans.GUIString and shows the result.
    /// </summary>
    public class PELMETRALabel : Label
    {
        public object Tag { get; set; }

        public string _text = null;

        public new string Text
        {
            get =>  base.Text;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _text = Trans.GUIString(value);
                }
                else
                    _text = value;
                base.Text = _text;
            }
        }

        public void SetText(string text, params string[] vars)
        {
            _text = Trans.GUIString(text, vars);
            base.Text = _text;
        }

        public PELMETRALabel() : base()
        {
            // The colour is read once, at construction, so a later change to
            // Model.Settings.TextColor does not recolour existing labels.
            TextColor = Settings.TextColor;
            Text = "";
        }

        public PELMETRALabel(string text) : this()
        {
            Text = text;
        }

        public void SetFormattedText(string text)
        {
            // Setting FormattedText to null and then assigning a fresh FormattedString replaces
            // any earlier spans, leaving exactly one span with the given text.
            FormattedText = null;
            FormattedText = new FormattedString();
            FormattedText.Spans.Add(new Span() { Text = text });
        }

        public bool TotallyCentered
        {
            // Write-only: true centres the label in its layout and its text on both axes. False
            // changes nothing, so it cannot undo an earlier true.
            set
            {
                if (value)
                {
                    HorizontalOptions = LayoutOptions.Center;
                    HorizontalTextAlignment = TextAlignment.Center;
                    VerticalOptions = LayoutOptions.Center;
                    VerticalTextAlignment = TextAlignment.Center;
                }
            }
        }

        public bool CentralHorizontalAlignment
        {
            set
            {
                if (value)
                {
                    HorizontalOptions = LayoutOptions.Center;
                    HorizontalTextAlignment = TextAlignment.Center;
                }
            }
        }
    }

    /// <summary>
    /// Menu entry that flips Model.Settings.Traditional and swaps its own icon to match. The static
    /// _switching counter is shared by all instances and both constructors, and no switch starts
    /// while the counter is positive.
    /// </summary>
    public class PELMETRATradSimplMenuItem : PELMETRAMenuItem
    {
        private static int _switching = 0;
        public PELMETRATradSimplMenuItem(PELMETRAContentPage page, Action onSwitch) : base(
            "traditional",
            "Traditional/Simplified",
            (mnu) =>
            {
                try
                {
                    if (_switching <= 0)
                    {
                        ++_switching;
                        // The setting is flipped before onSwitch runs, so the callback already
                        // sees the new value; the icon and the toast text are then chosen from
                        // that new value.
                        Settings.Traditional = !Settings.Traditional;
                        PELMETRAToast.Show("Switching to " + (Settings.Traditional ? "traditional" : "simplified") + " characters", true);
                        onSwitch();
                        mnu.Icon = (Settings.Traditional ? "traditional.png" : "simplified.png");
                        page.RefreshMenuItem(mnu);
                    }
                }
                catch (System.Exception exc)
                {
                    // Any exception from the toggle, the toast, the callback or the refresh is
                    // logged as an error and not passed on to the menu.
                    Logger.Log(exc, Logger.LogType.Error);
                }
                finally
                {
                    --_switching;
                }
            },
            Settings.Traditional ? "traditional.png" : "simplified.png"
            )
        {
            IconLightVersionInIOSHeader = true;
        }

        /// <summary>
        /// Asynchronous variant: doSwitch is awaited first, and the setting flips only when it
        /// returns true. This means doSwitch sees the old value and can stop the change by
        /// returning false.
        /// </summary>
        public PELMETRATradSimplMenuItem(PELMETRAContentPage page, Func<Task<bool>> doSwitch) : base(
            "traditional",
            "Traditional/Simplified",
            async (mnu) =>
            {
                try
                {
                    // cancel starts as true only when the counter shows no switch in progress;
                    // doSwitch's answer then replaces it, and true means the switch goes ahead.
                    bool cancel = _switching <= 0;
                    if (cancel)
                    {
                        cancel = await doSwitch();
                    }
                    if (cancel)
                    {
                        Logger.LogMessage("Switched to Traditional");
                        ++_switching;
                        Settings.Traditional = !Settings.Traditional;
                        PELMETRAToast.Show("Switching to " + (Settings.Traditional ? "traditional" : "simplified") + " characters", true);
                        mnu.Icon = (Settings.Traditional ? "traditional.png" : "simplified.png");
                        page.RefreshMenuItem(mnu);
                    }
                }
                catch (System.Exception exc)
                {
                    Logger.Log(exc, Logger.LogType.Error);
                }
                finally
                {
                    --_switching;
                }
            },
            Settings.Traditional ? "traditional.png" : "simplified.png"
            )
        {
            IconLightVersionInIOSHeader = true;
        }
    }

    /// <summary>
    /// Plain menu entry: Name identifies the item (it gives the fallback icon and the settings key
    /// for ShowIconInHeader), Text is the caption and OnClicked is the handler that pages run.
    /// </summary>
    public class PELMETRAMenuItem
    {
        private string _name ;
        public string Name { get => _name; set => _name = value; }

        private string _text;
        public string Text { get => _text; set => _text = value; }

        private System.Action _onClicked;
        public System.Action OnClicked { get => _onClicked; set => _onClicked = value; }

        public bool ShowIconInHeaderDefaultVal { get; set; }
        public bool ForceShowIconInHeader { get; set; }
        public bool ShowIconInHeader { 
            // The header-icon flag is stored in Model.Settings under the item's Name, so two items
            // with the same Name share one stored value. Until a value is saved, the getter
            // returns ShowIconInHeaderDefaultVal.
            get => Settings.Load(Name, ShowIconInHeaderDefaultVal); 
            set => Settings.Save(Name, value); 
        }

        public const string MIS_SETTINGS = "mm_settings";
        public const string MIS_FEEDBACK = "report";

        private string _icon;
        public string Icon 
        { 
            get
            {
                // An empty or null icon, which is the constructors' default, falls back to the
                // lower-cased Name plus ".png", e.g. Name "Share" gives "share.png"; in that case
                // Name must not be null.
                if (!string.IsNullOrEmpty(_icon))
                {
                    return _icon;
                }
                else
                {
                    return Name.ToLower() + ".png";
                }
            }
            set => _icon = value; 
        }

        public bool IconLightVersionInIOSHeader { get; set; }

        public string IconForMenuBar
        {
            get
            {
                string icon = Icon;
                if (Globals.OnIOS)
                {
                    // On iOS "48" is inserted before every dot, so "share.png" becomes
                    // "share48.png"; a name containing more than one dot is changed at each dot.
                    icon = icon.Replace(".", "48.");
                }
                return icon;
            }
        }

        /// <summary>
        /// Relies on ImageSource's implicit conversion from string, and builds a new source on each
        /// read.
        /// </summary>
        public ImageSource IconImage { get => (ImageSource) Icon; }
    
        /// <summary>
        /// Uses the caption as the Name as well, so the fallback icon and the stored header flag
        /// are derived from the caption.
        /// </summary>
        public PELMETRAMenuItem(string text, System.Action onClicked, string icon = "") : 
            this(text, text, onClicked, icon)
        {
        }       
        
        public PELMETRAMenuItem(string name, string text, System.Action onClicked, string icon = "") : 
            this(name, text,icon)
        {
            OnClicked = onClicked;
        }

        public PELMETRAMenuItem(string name, string text, System.Action<PELMETRAMenuItem> onClicked, string icon = "") :
            this(name, text, icon)
        {
            // Wraps the handler so that it receives this item and can change the item itself, as
            // the traditional/simplified item does with its icon.
            OnClicked = () => onClicked(this);
        }

        private PELMETRAMenuItem(string name, string text, string icon)
        {
            Name = name;
            Text = text;
            Icon = icon;
        }

        public class PELMETRAShareMenuItem : PELMETRAMenuItem
        {
            public PELMETRAShareMenuItem(string text) : base("Share", () => {}, "share.png")
            {
            }
        }
    }

    /// <summary>
    /// Collapsible section: a dark frame with a tappable header (title, an optional "Show
    /// all"/"Show less" label and an arrow image) above either the open content or an optional
    /// closed content.
    /// </summary>
    public class PELMETRAAccordion : StackLayout
    {
        private bool _isOpen;
        private string _label;
        private bool _alwaysOpen;
        private ScrollView ParentScrollView;
        private Frame fClosed = new Frame();
        private Frame fOpen = new Frame();

        public Action<bool> OnOpenClose;
        private int HEADER_FONT_SIZE = 18;

        private Color DefBackgroundColor { get => Color.FromRgb(50, 50, 50); }
        public Func<Element, ScrollToPosition, bool, Task> ScrollToEnsureVisibility { get; set; } 

        public new Color BackgroundColor
        {
            get => fClosed.BackgroundColor;
            set => fClosed.BackgroundColor = fOpen.BackgroundColor = value;
        }

        public PELMETRAAccordion(string label, bool isOpen = false, bool alwaysOpen = false,
            Func<Element, ScrollToPosition, bool, Task> scrollToEnsureVisibility = null) : base()
        {
            _label = label;
            // alwaysOpen forces the initial state to open regardless of isOpen.
            _isOpen = isOpen || alwaysOpen;
            _alwaysOpen = alwaysOpen;
            // This constructor builds no views; the section stays empty until the caller runs Init
            // with content.
            ScrollToEnsureVisibility = scrollToEnsureVisibility;
        }

        public PELMETRAAccordion(View content, string label, bool isOpen, bool alwaysOpen,
            Func<Element, ScrollToPosition, bool, Task> scrollToEnsureVisibility) : base()
        {
            _label = label;
            _isOpen = isOpen || alwaysOpen;
            _alwaysOpen = alwaysOpen;
            ScrollToEnsureVisibility = scrollToEnsureVisibility;
            Init(content);
        }

        public PELMETRAAccordion(View content, string label, bool isOpen = false, bool alwaysOpen = false, ScrollView parentScrollView = null) : base()
        {
            _label = label;
            _isOpen = isOpen || alwaysOpen;
            _alwaysOpen = alwaysOpen;
            ParentScrollView = parentScrollView;
            Init(content);
        }

        public PELMETRAAccordion(View contentOpen, View contentClosed, string label, bool isOpen = false, bool alwaysOpen = false, ScrollView parentScrollView = null) : base()
        {
            _label = label;
            _isOpen = isOpen || alwaysOpen;
            _alwaysOpen = alwaysOpen;
            ParentScrollView = parentScrollView;
            Init(contentOpen, contentClosed);
        }

        /// <summary>
        /// Each call adds a new frame to Children, so calling it a second time stacks another
        /// header and body. The closed content is optional.
        /// </summary>
        public void Init(View contentOpen, View contentClosed = null)
        {

            StackLayout slHeader = new StackLayout() {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40d,
                Margin = 0,
                Padding = 0
                };


            Label lblHeader = new Label()
            {
                Text = _label,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = HEADER_FONT_SIZE,
                TextColor = Color.White
            };

            slHeader.Children.Add(lblHeader);

            Frame fOpenClose = new Frame();

            PELMETRAWhiteLabel lblShowAll = new PELMETRAWhiteLabel(GetShowAllText())
            {
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
            };
            // The "Show all" label appears only when there is a closed view to switch from.
            if (contentClosed != null)
            {
                slHeader.AddChild(lblShowAll);
            }

            CachedImage imgOpenClose = new CachedImage()
            {
                Source = GetImgName(_isOpen),
                HeightRequest = 32d,
                WidthRequest = 32d,
                Margin = 0,
                HorizontalOptions = LayoutOptions.End
            };
            slHeader.AddChild(imgOpenClose);

            fOpenClose.BackgroundColor = DefBackgroundColor;
            fOpenClose.Padding = 5;
            fOpenClose.Margin = 5;

            StackLayout slContent = new StackLayout() { Spacing = 0, Margin = 0, Padding = 0 };

            slContent.Children.Add(slHeader);
            // Initial body: the closed content when the section is closed and closed content was
            // given, the open content when it is open, and nothing below the header when it is
            // closed without closed content.
            if (contentClosed != null && !_isOpen)
            {
                slContent.Children.Add(contentClosed);
            }
            else if (_isOpen)
            {
                slContent.Children.Add(contentOpen);
            }

            fOpenClose.Content = slContent;

            // Only the header row reacts to taps; the content below it does not.
            slHeader.SetTapRecognizer( () =>
            {
                _isOpen = !_isOpen;
                if (_isOpen)
                {
                    if (contentClosed != null)
                    {
                        slContent.Children.Remove(contentClosed);
                    }

                    slContent.Children.Add(contentOpen);
                    Focus();
                    // After opening, the optional callback scrolls the end of the section into
                    // view with animation. Then the parent ScrollView, if one was given, jumps
                    // without animation to the start of the section.
                    ScrollToEnsureVisibility?.Invoke(this, ScrollToPosition.End, true);
                    if (ParentScrollView != null)
                    {
                        ParentScrollView.ScrollToAsync(this, ScrollToPosition.Start, false);
                    }
                }
                else
                {
                    slContent.Children.Remove(contentOpen);
                    if (contentClosed != null)
                    {
                        slContent.Children.Add(contentClosed);
                    }
                    Focus();
                }

                // These lines read _isOpen after the toggle, so the label text and the arrow match
                // the new state; the image size is set back to 32 on every tap.
                lblShowAll.Text = GetShowAllText();
                imgOpenClose.Source = GetImgName(_isOpen);
                imgOpenClose.HeightRequest = 32;
                imgOpenClose.WidthRequest = 32;

                // Subscribers receive the new state, true for open, after the views have been
                // swapped.
                OnOpenClose?.Invoke(_isOpen);
            });

            Children.Add(fOpenClose);
        }

        private string GetShowAllText()
        {
            return _isOpen ? "Show less" : "Show all";
        }

        private string GetImgName(bool isOpen)
        {
            // Up arrow when the section is open, down arrow when it is closed.
            return isOpen ? "accordionup32.png" : "accordiondown32.png";
        }
    }
}
