using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    /// <summary>
    /// This layout can be used to show views stacked on top of each other like a panel ... although they are in different panels ... so any button can sit on top of them.
    /// <para/>We use it for example to add the wait screen and the custom busy indicator to any page.
    /// </summary>
    public class PELMETRAAbsoluteLayout : AbsoluteLayout
    {
        public void AddFillingChild(View v)
        {
            Children.Add(v, new Rectangle(new Point(0, 0), new Size(1, 1)), AbsoluteLayoutFlags.All);
        }
    }
}
