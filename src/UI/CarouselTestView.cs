/*
 * Builds a test screen for the carousel control, showing five starting pages from a view model
 * bound to a CarouselLayout. Each page is drawn by a gray view whose label shows that page's
 * FromSentenceIndex. The carousel's items come from Pages, and its selection is bound two-way to
 * CurrentPage, which starts at the first page. Each selection change appends one more page to
 * Pages.
 */
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.CustomControls.Carousel;
using TorlaDex.UI.TextPageAndHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorlaDex.UI
{
    public class CarouselTestView : ContentView
    {
        CarouselTestViewModel vm = new CarouselTestViewModel();
        CarouselLayout carousel = new CarouselLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            IndicatorStyle = CarouselLayout.IndicatorStyleEnum.Dots,
            ItemTemplate = new DataTemplate(typeof(CVPageView))
        };


        public CarouselTestView()
        {
            // The bindings on Pages and CurrentPage below resolve against vm, which the carousel
            // inherits once it is placed in the grid.
            BindingContext = vm;

            carousel.SelectedIndexChanged += Carousel_SelectedIndexChanged;
            carousel.SetBinding(CarouselLayout.ItemsSourceProperty, "Pages");
            carousel.SetBinding(CarouselLayout.SelectedItemProperty, "CurrentPage", BindingMode.TwoWay);

            var myGrid = PELMETRAGrid.GetRowsGrid(GridLength.Star, new GridLength(20));
            myGrid.BackgroundColor = Color.AntiqueWhite;

            myGrid.AddChild(carousel);
            Content = myGrid;
        }

        private void Carousel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The new page's number is one past the selected index: selecting index 2 appends a
            // page showing 3. It goes to the end of the list, not after the selection.
            int idx = carousel.SelectedIndex + 1;
            vm.Pages.Add(new CarouselPageVM(new PageFromTo(idx, idx, idx, idx)));
        }

        public class CarouselTestViewModel : CarouselBaseViewModel
        {
            public CarouselTestViewModel()
            {
                Pages = new List<CarouselBaseViewModel>();

                // add 5 initial pages
                for (int i = 0; i <= 4; i++)
                {
                    Pages.Add(new CarouselPageVM(new PageFromTo(i, i, i, i)));
                }

                CurrentPage = Pages.First();
            }
        }

        class CarouselPageVM : CarouselBaseViewModel
        {
            public int FromSentenceIndex { get; set; }
            /// <summary>
            /// Only FromSentenceIndex is taken from the PageFromTo; the other three values passed
            /// in are not kept.
            /// </summary>
            public CarouselPageVM(PageFromTo pvt)
            {
                this.FromSentenceIndex = pvt.FromSentenceIndex;
            }
        }

        class CVPageView : ContentView
        {
            public CVPageView()
            {
                var label = new Xamarin.Forms.Label();
                // The label is bound by name to the item's FromSentenceIndex, so the five initial
                // pages show 0 to 4.
                label.SetBinding(Label.TextProperty, "FromSentenceIndex");
                label.Margin = new Thickness(10);

                BackgroundColor = Color.Gray;
                this.Content = label;
            }

            protected override void OnSizeAllocated(double width, double height)
            {
                base.OnSizeAllocated(width, height);
            }
        }
    }
}
