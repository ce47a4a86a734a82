/*
 * Builds one tutorial screen from a TutE entry. The constructor creates a screenshot, an optional
 * overlay, a transparent swipe layer and a caption box, stacks them in one grid, then calls Draw
 * to fill them from the entry. Taps on the images, the text or the forward arrow, and left swipes,
 * await ShowNext. The back arrow and right swipes await ShowPrev. Dispose empties the layouts and
 * drops the image sources.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorlaDex.UI.MainMenuPages.Tutorial
{
    public class TutorialImgView : CustomControls.PELMETRAContentView, IDisposable
    {
        Tutorials TutType { get; set; }
        /// <summary>
        /// Set once in the constructor; Draw reads the caption text, image names, vertical
        /// placement and offsets from it.
        /// </summary>
        TutEntry TutE { get; }

        Frame fText = new Frame();

        Label lblExpl = new Label { TextColor = Color.Black, FontSize = 20, Margin = 5 };

        CachedImage imgExpl;
        CachedImage imgMain;
        Grid alMain;
        CustomControls.PELMETRAAbsoluteSwipeableLayout alSwipe;


        public TutorialImgView(TutEntry te, Func<Task> ShowNext, Func<Task> ShowPrev)
        {
            TutE = te;
            fText = new Frame();
            imgExpl = new CachedImage();
            imgMain = new CachedImage();
            lblExpl = new Label { TextColor = Color.Black, FontSize = 20, Margin = 5 };
            alMain = new Grid();
            lblExpl.VerticalOptions = lblExpl.HorizontalOptions = LayoutOptions.Center;

            // One handler shared by overlay, caption text and screenshot, so a tap anywhere on the
            // picture advances.
            async void OnImgTap()
            {
                await ShowNext();
            }


            imgExpl.SetTapRecognizer(OnImgTap);
            lblExpl.SetTapRecognizer(OnImgTap);
            imgMain.SetTapRecognizer(OnImgTap);

            // A 48-unit back column, the caption in the star column taking the remaining width,
            // and a 48-unit forward column.
            Grid bGrid = CustomControls.PELMETRAGrid.GetColumnsGrid(new GridLength[] { new GridLength(48), GridLength.Star, new GridLength(48) });

            Grid backGrid = new Grid { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            CachedImage backImg = new CachedImage() { Source = "tut_back.png", WidthRequest = 48 };
            // Both the icon and its surrounding grid step back, so a tap anywhere in the column
            // counts.
            backImg.SetTapRecognizer(async () => await ShowPrev());
            backGrid.SetTapRecognizer(async () => await ShowPrev());
            backGrid.AddChild(backImg);

            bGrid.AddChild(backGrid);
            bGrid.AddChild(lblExpl, 1);

            Grid forwardGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            CachedImage nextImg = new CachedImage() { BackgroundColor = Color.Transparent, Source = "tut_forward.png", WidthRequest = 48 };
            nextImg.SetTapRecognizer(async () => await ShowNext());
            forwardGrid.SetTapRecognizer(async () => await ShowNext());
            forwardGrid.AddChild(nextImg);


            bGrid.AddChild(forwardGrid, 2);

            fText.VerticalOptions = fText.HorizontalOptions = LayoutOptions.Center;
            fText.Padding = 3;
            fText.Margin = 5;
            fText.OutlineColor = Color.Black;
            fText.BackgroundColor = new Color(1,1,0.8);
            fText.HasShadow = false;
            fText.Content = bGrid;


            // Later children are drawn above earlier ones: the overlay over the screenshot, the
            // swipe layer over both, and the caption box last so its arrows get taps before the
            // swipe layer.
            alMain.AddChild(imgMain);
            alMain.AddChild(imgExpl);

            imgMain.SetMargin(-1, 5, -1, -1);
            imgExpl.SetMargin(-1, 5, -1, -1);
            fText.SetMargin(-1, 5, -1, -1);

            alSwipe = new CustomControls.PELMETRAAbsoluteSwipeableLayout() { BackgroundColor = Color.Transparent };
            alSwipe.HorizontalOptions = alSwipe.VerticalOptions = LayoutOptions.FillAndExpand;

            alSwipe.OnRightSwipe = async () => await ShowPrev();
            alSwipe.OnLeftSwipe = async () => await ShowNext();
            alSwipe.SetTapRecognizer(async () => await ShowNext());

            alMain.AddChild(alSwipe);
            alMain.AddChild(fText);
            this.Content = alMain;


            // Draw only sets properties, so every control must already exist and be placed.
            Draw();
        }




        private void Draw()
        {

            fText.VerticalOptions = TutE.VerticalAlignment;

            fText.SetMargin(-1, TutE.TopOffset, -1, -1);
            fText.SetMargin(-1, -1, -1, TutE.BottomOffset);

            lblExpl.Text = TutE.Text;


            // Main name "menu" with overlay "arrow" gives "tut_menu.png" and "tut_menu_arrow.png".
            string mainImg = "tut_" + TutE.MainImgName;

            imgMain.Source = mainImg + ".png";

            // "none" marks an entry without overlay; the overlay is then hidden but its previous
            // Source is kept.
            if (TutE.OverlayImgName != "none")
            {
                imgExpl.Source = mainImg + "_" + TutE.OverlayImgName + ".png";
                imgExpl.IsVisible = true;
            }
            else
            {
                imgExpl.IsVisible = false;
            }

            // Both images take this view's size request, so the overlay is laid out at the
            // screenshot's size.
            imgMain.HeightRequest = this.HeightRequest;
            imgMain.WidthRequest = this.WidthRequest;

            imgExpl.HeightRequest = this.HeightRequest;
            imgExpl.WidthRequest = this.WidthRequest;


        }

        public void Dispose()
        {
            // After this the fields are null, so Dispose must be the last call on the view.
            alMain.Children.Clear();
            alSwipe.Children.Clear();

            alMain = null;
            alSwipe = null;
            fText = null;

            imgExpl.Source = null;
            imgMain.Source = null;

            imgExpl = null;
            imgMain = null;

            lblExpl = null;

            this.Content = null;
        }
    }
}
