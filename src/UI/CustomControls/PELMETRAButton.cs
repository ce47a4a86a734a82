/*
 * Extends the Xamarin.Forms Button with color presets and click debouncing. Clicked goes to a
 * private handler that, with AutoDisable on, paints ClickedColor and sets IsPseudoDisabled, raises
 * PELMETRAClicked and runs PELMETRACommand. With AutoReEnable on, it then schedules the background
 * to be restored after AutoDisableReEnableIntervalMS. The hidden BackgroundColor stores each
 * assigned color in OriginalBGColor, which the click and IsEnabled paths paint back later. Style
 * setters overwrite colors when set, so whichever setter runs last decides the look.
 */
using System;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAButton : Button
	{
        protected const int HEIGHT_SMALL_SCREEN = 36; 
        protected const int HEIGHT_LARGE_SCREEN = 50;
        public int StandardHeight 
        { 
            get{ return Settings.IsLargeScreenTmp ? HEIGHT_LARGE_SCREEN : HEIGHT_SMALL_SCREEN; }
        }

        /// <summary>
        /// Executed with a null parameter right after PELMETRAClicked on each accepted click.
        /// </summary>
        public Command PELMETRACommand;
        public event EventHandler PELMETRAClicked;

        public bool AutoDisable
        { 
            get; set; 
        }

        public const double FONT_SIZE_ADDITION = 30;

        public bool AutoReEnable 
        {
            get; set; 
        }

        public object Tag 
        {
            get; set; 
        }

        public int AutoDisableReEnableIntervalMS
        {
            get;
            set;
        } = 300;

        public Color ClickedColor
        {
            get;
            set;
        } = Color.Gray;

        protected bool IsPseudoDisabled
        {
            get;
            set;
        }

        private bool  _darkStyle;
        public bool DarkStyle
        {
            get
            {
                return _darkStyle;
            }
            set
            {
                _darkStyle = value;
                BorderColor = _darkStyle ? Color.Black : Color.White;
                TextColor = BorderColor;
            }
        }

        /// <summary>
        /// On iOS the stored text is padded with two spaces on each side and the getter strips
        /// them: "OK" is stored as "  OK  " and read back as Substring(2, 2). Like IsEnabled and
        /// BackgroundColor it is declared with new, so only references typed as this class reach
        /// it.
        /// </summary>
        public new string Text
        {
            get
            {
                if (Globals.OnIOS && base.Text != null && base.Text.Length > 4)
                    return base.Text.Substring(2, base.Text.Length - 4);
                return base.Text;
            }
            set
            {
                if (Globals.OnIOS)
                    base.Text = "  " + value + "  ";
                else
                    base.Text = value;
            }
        }

        private bool _blueStyle;
        public bool BlueStyle
        {
            get
            {
                return _blueStyle;
            }
            set
            {
                _blueStyle = value;
                if (_blueStyle)
                {
                    BorderColor = Settings.DarkMode ? Color.White : Globals.DS_BLUE;

                    BackgroundColor = Globals.DS_BLUE;
                    TextColor = Color.White;
                }
            }
        }

        bool _isEnabled = true;
        /// <summary>
        /// Hides the base IsEnabled and never changes it, so the platform button still raises
        /// Clicked; the click handler reads this flag to ignore the click. The setter only
        /// repaints, on the main thread, using ClickedColor while disabled or pseudo-disabled.
        /// </summary>
        public new bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (!IsEnabledDontFuckAroundWithColors)
                {
                    ThreadHelper.DoOnMainThread(() =>
                    {
                        if (value && !IsPseudoDisabled)
                            base.BackgroundColor = OriginalBGColor;
                        else
                            base.BackgroundColor = ClickedColor;
                    });
                }
                _isEnabled = value;
            }
        }
        /// <summary>
        /// When true, IsEnabled changes only update the flag and leave the background alone.
        /// </summary>
        protected bool IsEnabledDontFuckAroundWithColors;

        public PELMETRAButton(bool darkStyle = false, bool drawBorder = true, bool hasMargin = true)
		{
            VerticalOptions  = LayoutOptions.End;
            HeightRequest = Settings.IsLargeScreenTmp ? HEIGHT_LARGE_SCREEN : HEIGHT_SMALL_SCREEN;
            DarkStyle = darkStyle;
            BackgroundColor = Color.Transparent;
            FontSize = 12;
            AutoDisable = true;
            AutoReEnable = true;
            Padding = new Thickness(8, 0, 8, 0);

            Clicked += PELMETRAButton_Clicked;
            if (hasMargin)
                Margin = new Thickness(0, 2);
            if (drawBorder)
            {
                // Half the height rounds the ends: a height of 36 gives a radius of 18, and 50
                // gives 25.
                BorderRadius = (int)HeightRequest / 2;
                BorderWidth = 3;
            }
        }

        bool _large = false;
        /// <summary>
        /// Multiplies the current values, so setting true on a default small-screen button turns
        /// height 36 into 39.6 and font 12 into 16.8. Setting false undoes nothing, and
        /// BorderRadius keeps its constructor value.
        /// </summary>
        public bool Large
        {
            get { return _large; }
            set 
            { 
                _large = value; 
                if (value)
                {
                    HeightRequest = HeightRequest * 1.1;
                    FontSize = FontSize * 1.4;
                }
            }
        }

        bool _dsStyle;
        public bool DSStyle
        {
            get
            {
                return _dsStyle;
            }
            set
            {
                _dsStyle = value;
                if (value)
                {
                    BackgroundColor = Globals.DS_BLUE;
                    TextColor = Color.White;
                }
            }
        }

        public Color OriginalBGColor
        { get; set; }
		public new Color BackgroundColor
        {
            get 
            { 
                return OriginalBGColor; 
            }
            set 
            {
                OriginalBGColor = value;
                base.BackgroundColor = value; 
            }
        }
        public PELMETRAButton(string text, bool darkStyle = false) : this(darkStyle, true, true)
		{
            Text = text;
		}
 
        private void PELMETRAButton_Clicked(object sender, EventArgs e)
        {
            // BackgroundColor here returns OriginalBGColor, so a button whose assigned background
            // equals ClickedColor ignores every click.
            if (BackgroundColor == ClickedColor || IsPseudoDisabled || !IsEnabled)
                return;
            if (AutoDisable)
            {
                base.BackgroundColor = ClickedColor;
                IsPseudoDisabled = true;
            }
            PELMETRAClicked?.Invoke(this, new System.EventArgs());
            PELMETRACommand?.Execute(null);
            // The restore is scheduled after both handlers return; it repaints only if the button
            // is still enabled, otherwise the disabled color stays.
            if (AutoReEnable)
            {
                Globals.StartDelayed(() =>
                {
                    IsPseudoDisabled = false;
                    if (IsEnabled)
                        BackgroundColor = OriginalBGColor;
                }, AutoDisableReEnableIntervalMS);
            }
        }
	}

}
