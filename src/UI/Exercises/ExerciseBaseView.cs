/*
 * Provides the shared frame for exercise views: a grid with the exercise content in the top
 * star-sized row and buttons below. SetContent places the content, an optional extra button and
 * Skip. Finished swaps Skip for Continue in the same cell. Both buttons raise OnContinue, and
 * Skipped tells the listener which of the two ended the exercise.
 */
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.Exercises
{
    public class ExerciseBaseView : PELMETRAContentView
    {
        protected Grid gMain = PELMETRAGrid.GetRowsGrid(GridLength.Star, GridLength.Auto);


        /// <summary>
        /// Starts true and is cleared only by Finished, so a view left through Skip reports true.
        /// </summary>
        public bool Skipped { get; protected set; } = true;

        private PELMETRAMainMenuButton btnContinue = new PELMETRAMainMenuButton("Continue");
        private PELMETRAMainMenuButton btnSkip = new PELMETRAMainMenuButton("Skip");

        /// <summary>
        /// Subclasses add to this count for each wrong answer.
        /// </summary>
        public int ErrCnt { get; protected set; }
        public PELMETRALabel lblResult = new PELMETRALabel() { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 20 };

        public event System.EventHandler OnContinue;

        public ExerciseBaseView()
        {
            btnSkip.Clicked += BtnSkip_Clicked;
            btnContinue.Clicked += BtnContinue_Clicked;
            

            Content = gMain;
        }

        protected void SetContent(View v, PELMETRAButton btn = null)
        {
            gMain.AddChild(v, 0);
            
            if (btn != null)
            {
                // An extra button needs a third row, with Skip moving down below it.
                gMain.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto});
                gMain.AddChild(btn, 1);
                gMain.AddChild(btnSkip, 2);
            }
            else
            {
                gMain.AddChild(btnSkip, 1);
            }
        }

        private void Continue()
        {
            try
            {
                // Any exception from the handlers is swallowed; with no subscriber, the invocation
                // throws and is swallowed too.
                OnContinue(this, null);
            }
            catch (System.Exception)
            {
            }
        }
        protected void Finished()
        {
            Skipped = false;
            
            // Continue takes the exact cell that Skip held, whether row 1 or row 2.
            int col = Grid.GetColumn(btnSkip), row = Grid.GetRow(btnSkip);
            gMain.Children.Remove(btnSkip);
            
            
            gMain.AddChild(btnContinue, col, row);
        }

        
        private void BtnContinue_Clicked(object sender, System.EventArgs e)
        {
            Continue();
        }
        private void BtnSkip_Clicked(object sender, System.EventArgs e)
        {
            Continue();
        }

    }

}
