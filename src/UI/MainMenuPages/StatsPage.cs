/*
 * Draws a bar chart of known words per time bucket from KnownWordsList.DefInst, built by hand from
 * Grid bars and labels placed in an AbsoluteLayout. The whole page, including the option pickers,
 * is rebuilt whenever the allocated width changes. Each picker or checkbox change calls
 * DrawGridNeu, which replaces the previous chart layout with a new one. Bar positions and heights
 * come from the page's current Width and Height, so drawing depends on a size having been
 * allocated first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
using XLabs.Forms.Charting.Controls;

namespace TorlaDex.UI.MainMenuPages
{
    public class StatsPage : PELMETRAContentPage
    {
        PELMETRACheckBox chkTestData;
        Picker pChartType;
        Picker pItemsNr;
        Picker pTimeframe;
        AbsoluteLayout alChart = new AbsoluteLayout();
        Chart cChart;
        StackLayout slMain;
        /// <summary>
        /// Last width the controls were built for. A size change that keeps the width, such as a
        /// height-only change, leaves the page as it is.
        /// </summary>
        double oldWidth;

        /// <summary>
        /// Parses the picker text, which is one of the numbers 2 to 10 added in OnSizeAllocated.
        /// </summary>
        private int ItemsNr => int.Parse(pItemsNr.SelectedItem.ToString());

        public StatsPage() : base(true)
        {
            Title = "Statistics";
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            try
            {
                // Controls are created from scratch, so earlier picker choices go back to their
                // defaults after a width change such as a rotation.
                if (width != oldWidth)
                {
                    chkTestData = new PELMETRACheckBox("Use Testdata", false) { IsVisible = Settings.DeveloperMode };
                    chkTestData.Checked += async (o, e) => { await DrawGridNeu(); };
                    pChartType = new Picker();
                    pTimeframe = new Picker();
                    pItemsNr = new Picker();
                    cChart = new Chart();
                    slMain = new StackLayout();
                    oldWidth = width;

                    StackLayout slOptions = new StackLayout();

                    Grid gChartType = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Auto);
                    gChartType.Children.Add(new PELMETRASettingsLabel() { Text = "Show", VerticalOptions = LayoutOptions.Center });

                    pChartType.Items.Add("Total known words count");
                    pChartType.Items.Add("Number of words learned");
                    pChartType.SelectedIndex = 0;
                    gChartType.AddChild(pChartType, 1);

                    slOptions.AddChild(gChartType);

                    // Each handler is attached after its default index is set, so the defaults
                    // trigger no redraw, and the single DrawGridNeu call at the end draws the
                    // first chart.
                    pChartType.SelectedIndexChanged += new EventHandler(PChartType_SelectedIndexChanged);

                    Grid gTimeFrame = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, PELMETRAGridLength.Auto, PELMETRAGridLength.Auto);
                    gTimeFrame.Children.Add(new PELMETRASettingsLabel() { Text = "In the last ", VerticalOptions = LayoutOptions.Center });

                    for (int i = 2; i < 11; i++)
                    {
                        pItemsNr.Items.Add(i.ToString());
                    }

                    //Set default Itemsnumber to 7 so days works
                    pItemsNr.SelectedIndex = 5;
                    gTimeFrame.AddChild(pItemsNr, 1);
                    pItemsNr.SelectedIndexChanged += new EventHandler(PItemsNr_SelectedIndexChanged);

                    pTimeframe.Items.Add("days");
                    pTimeframe.Items.Add("weeks");
                    pTimeframe.Items.Add("months");
                    pTimeframe.SelectedIndex = 0;
                    gTimeFrame.AddChild(pTimeframe, 2);
                    pTimeframe.SelectedIndexChanged += new EventHandler(PTimeframe_SelectedIndexChanged);

                    slOptions.AddChild(gTimeFrame);
                    slOptions.AddChild(chkTestData);
                    slOptions.BackgroundColor = Color.Black;
                    BackgroundColor = Settings.BackgroundColor;
                    slMain.AddChild(slOptions);

                    Content = slMain;
                    await DrawGridNeu();
                }
            } catch (Exception ex)
            {
                Logger.Log(ex, Logger.LogType.Error, "OnSizeAllocated");
            }
        }

        /// <summary>
        /// Bucket length in days: 1 for days, 7 for weeks, and 30 for months or any other index.
        /// </summary>
        private int GetInterval()
        {
            if (pTimeframe.SelectedIndex == 0)
                return 1;
            if (pTimeframe.SelectedIndex == 1)
                return 7;
            else
                return 30;
        }

        /// <summary>
        /// Index 0 is the total count chart, which adds the buckets up as a running total; index 1
        /// plots each bucket on its own.
        /// </summary>
        public bool IsCumulative => pChartType.SelectedIndex == 0;

        private async void PTimeframe_SelectedIndexChanged(object sender, EventArgs e)
        {
            await DrawGridNeu();
        }

        private async void PChartType_SelectedIndexChanged(object sender, EventArgs e)
        {
            await DrawGridNeu();
        }

        private async void PItemsNr_SelectedIndexChanged(object sender, EventArgs e)
        {
            await DrawGridNeu();
        }

        private async Task DrawGridNeu()
        {
            try
            {
                if (cChart != null)
                {
                    if (slMain.Children.Contains(alChart))
                        slMain.Children.Remove(alChart);
                }

                alChart = new AbsoluteLayout();
                alChart.HorizontalOptions = alChart.VerticalOptions = LayoutOptions.FillAndExpand;
                List<KnownWord> words = await KnownWordsList.DefInst.LoadList();
                int tcc = 0;

                List<DataPoint> values = new List<DataPoint>();
                // Walks from the oldest bucket to the newest. Bucket i runs from now minus (i+1)
                // intervals up to now minus i intervals, end excluded. With weeks and 7 items, i =
                // 6 comes first and spans 49 to 42 days ago; i = 0 comes last and covers the past
                // 7 days.
                for (int i = ItemsNr - 1; i >= 0; i--)
                {

                    DateTime date1 = DateTime.Now.Subtract(TimeSpan.FromDays((i + 1) * GetInterval()));
                    DateTime datenext = DateTime.Now.Subtract(TimeSpan.FromDays(i * GetInterval()));
                    string datum = datenext.ToShortDateString();

                    // Multi-day buckets are labelled start - end on two lines; single days show
                    // only the end date.
                    if (GetInterval() > 1)
                        datum = date1.ToShortDateString() + " - \n" + datum;

                    // Removes the current year from dates formatted with dots or slashes to keep
                    // the labels short; other years and other separators stay.
                    datum = datum.Replace("." + DateTime.Now.Year.ToString(), "");
                    datum = datum.Replace("/" + DateTime.Now.Year.ToString(), "");

                    int count = 0;

                    if (chkTestData.IsChecked)
                    {
                        count = Globals.GetRandomInt(10) * GetInterval();
                    }
                    else
                    {
                        // The range is half-open, so a word learned exactly on a boundary counts
                        // only in the later bucket.
                        count = words.Where(n => n.LearnedAt >= date1 && n.LearnedAt < datenext).Count();
                    }

                    // The running total starts at zero at the oldest bucket shown, so it sums the
                    // words learned within the shown range, not all known words.
                    if (IsCumulative)
                        tcc += count;
                    else
                        tcc = count;

                    //Damit talkback nicht explodiert
                    System.Threading.Thread.Sleep(100);

                    values.Add(new DataPoint(datum, tcc));
                }

                // Each bar gets an equal slot of the width minus 30, and the bars start 20 in from
                // the left.
                double nextx = (Width - 30) / values.Count;

                // At least 1, so an all-zero series divides into zero-height bars instead of
                // dividing by zero.
                double maxvalue = Math.Max(1, values.Max(n => n.Value));
                double maxheight = Height - 150;

                // Two axis labels. i = 1 puts maxvalue at the top (y 0), and i = 2 puts half of it
                // midway. With maxheight 400 and maxvalue 50, "50" goes at y 0 and "25" at y 200.
                for (int i = 1; i < 3; i++)
                {
                    double y = maxheight / i;

                    PELMETRALabel lbl1 = new PELMETRALabel() { Text = ((int)(maxvalue / i)).ToString() };
                    alChart.Children.Add(lbl1, new Point(5, maxheight - y));
                }

                double barwidth = nextx * 0.66;

                for (int i = 0; i < values.Count; i++)
                {
                    // Scales each value to the chart height. The bar's top is at maxheight - val,
                    // so all bars share the baseline at maxheight. Value 25 of a maximum of 50
                    // with maxheight 400 gives a bar 200 high, from y 200 to y 400.
                    double val = ((values[i].Value / maxvalue)) * maxheight;

                    Grid gChart = new Grid();
                    gChart.BackgroundColor = Color.Red;
                    gChart.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(val) });
                    gChart.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(barwidth) });
                    gChart.Children.Add(new Label() { Text = " " });
                    if (IsCumulative)
                        alChart.Children.Add(gChart, new Rectangle(nextx * i + 20, maxheight - val, barwidth, val));
                    else
                        alChart.Children.Add(gChart, new Rectangle(nextx * i + 20, maxheight - val, barwidth, val));

                    
                    PELMETRALabel lbl1 = new PELMETRALabel() { Text = values[i].Label };

                    // Date labels sit 17 below the shared baseline, under their bars.
                    alChart.Children.Add(lbl1, new Point(nextx * i + 20, maxheight + 17));
                }

                slMain.AddChild(alChart);
                return;
            } catch (Exception ex)
            {
                // A failure is logged and the page keeps its current layout; the old chart may
                // already have been removed by then.
                Logger.Log(ex, Logger.LogType.Error, "DrawGridNeu");
            }
        }
    }
}
