/*
 * Measures how big strings render in the app's fonts and saves the results for later layout. A
 * transparent label is placed off to the side, and every SizeChanged event starts a one-shot
 * timer. The timer callback records the label's size, replaces it with the next string and moves
 * the progress bar. Pinyin strings are measured first and ASCII strings after them. When the last
 * ASCII width is stored, the widths are saved, initialization is marked complete and
 * InitializationCompleted fires once.
 */
using TorlaDex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorlaDex {
public class InitializationView : ContentView {
    private int pIndex;
    private int aIndex;

    /// <summary>
    /// Each new label adds this step, so after pinyin count plus ASCII count labels the bar reaches
    /// 1.0. Example: 300 pinyin and 100 ASCII strings give 0.0025 per step.
    /// </summary>
    private double progressIncrement {
        get { return 1.0 / (Hanzi.DirtyPinyinList.Count + Hanzi.AsciiList.Count); }
    }

    AbsoluteLayout alMain = new AbsoluteLayout();
    private Label lbl;
    private Label lblHeader;
    ProgressBar pbProgress = new ProgressBar();
    private readonly Object locker = new object();
    private Point LblLocation = new Point(100, 0);

    public event EventHandler InitializationCompleted;

    public InitializationView (bool invisibleMode, string text = "") {
        // There is one extra slot because slot 0 holds the width of the first hanzi label. The
        // width of DirtyPinyinList[i] lands in slot i+1.
        Hanzi.PinyinWidth = new double[Hanzi.DirtyPinyinList.Count + 1];
        Hanzi.AsciiWidth = new double[Hanzi.AsciiList.Count];

        alMain.HeightRequest = 30;
        // With no caption given, invisible mode uses "Initializing" and visible mode uses
        // "Applying settings". The header is hidden in invisible mode.
        if (string.IsNullOrEmpty(text)){
            text = invisibleMode ?  "Initializing" : "Applying settings";
        }
        lblHeader = new Label { Text = text, TextColor = Color.White, IsVisible = !invisibleMode};
        if (Globals.OnIOS) {
            lblHeader.SetMargin(-1, -1, -1, 5);
        }
        StackLayout text1 = new StackLayout();
        text1.AddChild(lblHeader);
        text1.AddChild(lblHeader);
        alMain.Children.Add(lblHeader, new Point(5, 5));


        if (Globals.OnIOS) {
            pbProgress.SetMargin(-1, 5, -1, -1);
        }
        pbProgress.IsVisible = !invisibleMode;
        pbProgress.HorizontalOptions = LayoutOptions.StartAndExpand;
        alMain.Children.Add(pbProgress, new Point(5, 22));

        // The text is transparent, so the measured label never shows. Its first size gives the
        // hanzi height and the width for slot 0.
        lbl = new Label { Text = "起", FontSize = Settings.HanziFontSize, HorizontalOptions = LayoutOptions.Start, TextColor = Color.Transparent };
        lbl.SizeChanged += Lbl_SizeChanged;
        alMain.Children.Add(lbl, LblLocation);
        Content = alMain;
        alMain.SizeChanged += GMain_SizeChanged;

    }

    private void GMain_SizeChanged(object sender, EventArgs e)
    {
        // The bar sits at x 5, so taking 10 off the width leaves a 5-unit gap on each side.
        pbProgress.WidthRequest = alMain.Width - 0 - 10;
    }



    /// <summary>
    /// Reveals the header and progress bar, for example when the view was built in invisible mode.
    /// </summary>
    public void SetVisible() {
        lblHeader.IsVisible = true;
        pbProgress.IsVisible = true;
    }


    private void Lbl_SizeChanged(object sender, EventArgs e) {
        Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1), ShowNextPinyin);
    }
    
    /// <summary>
    /// Returns false so each timer fires only once; the next step starts from the next label's
    /// SizeChanged. The lock stops two callbacks from mixing their record, replace and increment
    /// steps.
    /// </summary>
    private bool ShowNextPinyin()
    {
        lock (locker){

            // Adding 1 to the width leaves a margin. Example: a label 23.4 wide is stored as 24.4.
            if(pIndex < Hanzi.PinyinWidth.Length){
                Hanzi.PinyinWidth[pIndex] = lbl.Width + 1;
            }
            else{
                Globals.DoNothing();
            }
            // When pIndex equals the count, the last pinyin width has just been stored. The index
            // moves past the end so later callbacks stop, and the ASCII pass starts directly.
            if(pIndex == Hanzi.DirtyPinyinList.Count){
                pIndex++;
                Settings.WritePinyinWidth();
                ShowNextAscii();
                return false;
            }
            else if(pIndex > Hanzi.DirtyPinyinList.Count){
                return false;
            }
            double topOffset = Globals.OnIOS ? 5 : 0;
            if (pIndex == 0)
            {
                // iOS adds a 5-unit top offset to the hanzi height. At index 1 the label on screen
                // is the first pinyin string, so its height becomes the pinyin height.
                Settings.HanziHeight = lbl.Height + topOffset;
            }
            else if(pIndex == 1){
                Settings.PinyinHeight = lbl.Height;
            }

            alMain.Children.Remove(lbl);
            lbl = new Label { Text = Hanzi.DirtyPinyinList[pIndex], FontSize = Settings.PinyinFontSize, HorizontalOptions = LayoutOptions.Start, TextColor = Color.Transparent };
            lbl.SizeChanged += Lbl_SizeChanged;
            alMain.Children.Add(lbl, LblLocation);
            pIndex++;
            pbProgress.Progress += progressIncrement;
            return false;
        }
    }

 

    private void LblAscii_SizeChanged(object sender, EventArgs e) {
        Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1), ShowNextAscii);
    }


    /// <summary>
    /// With aIndex at 0 nothing is recorded yet; the first ASCII label is only created. After that,
    /// each call stores the width of the label made by the previous call in slot aIndex-1, then
    /// creates the next label.
    /// </summary>
    private bool ShowNextAscii() {
        lock (locker)
            try
            {
                if (aIndex > 0)
                {
                    if (aIndex < Hanzi.AsciiWidth.Length)
                    {
                        Hanzi.AsciiWidth[aIndex - 1] = lbl.Width;
                    }
                    else
                    {
                        // The final width is stored here and aIndex moves past the length, so any
                        // further callback returns at once.
                        if (aIndex == Hanzi.AsciiWidth.Length)
                        {
                            // The header changes only when it still shows the default
                            // invisible-mode caption.
                            if(lblHeader.Text == "Initializing")
                            {
                                lblHeader.Text = "Finishing up initialization...";
                            }
                            Hanzi.AsciiWidth[aIndex - 1] = lbl.Width;
                            aIndex++;
                            Settings.WriteAsciiWidth();
                            Settings.IsInitialisationCompleted = true;
                            InitializationCompleted?.Invoke(this, null);
                            // Clearing the event after raising it makes sure subscribers are
                            // called only once.
                            InitializationCompleted = null;
                            return false;
                        }
                        else
                        {
                            return false;
                        }

                    }
                }

                alMain.Children.Remove(lbl);
                lbl = new Label { Text = Hanzi.AsciiList[aIndex], FontSize = Settings.HanziFontSize, HorizontalOptions = LayoutOptions.Start, TextColor = Color.Transparent };
                lbl.SizeChanged += LblAscii_SizeChanged;
                alMain.Children.Add(lbl, LblLocation);
                aIndex++;
                pbProgress.Progress += progressIncrement;
                return false;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "ShowNextAscii");
                return false;
            }
    }
}
}
