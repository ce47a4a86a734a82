using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public static class PELMETRAGridExtensions
    {
        /// <summary>
        /// Automatically adds one row per given view to the grid.  
        /// Allows for "chaining" as it returns the grid again afterwards ... :)
        /// <para/>
        /// If only set to "1 row" then everything beyond the first element is hidden for the user (but not removed)
        /// <para/>
        /// This is a cute extension method so you may use it like this: "new Grid().SetChildrenRows(new { Label1, Label2,...)". For more info see ... ugh ig coogle for C# extensions methods :)
        /// </summary>
        /// <param name="g"></param>
        /// <param name="children"></param>
        /// <returns></returns>
        public static Grid SetChildrenRows(this Grid g, params View[] children)
        {
            for (int i = 0; i < children.Length; i++)
                g.AddChildInRow(children[i], i);
            return g;
        }

        /// <summary>
        /// See SetChildrenRows
        /// </summary>
        /// <returns>The children cols.</returns>
        /// <param name="g">The grid.</param>
        /// <param name="children">Children.</param>
        public static Grid SetChildrenCols(this Grid g, params View[] children)
        {
            for (int i = 0; i < children.Length; i++)
                g.AddChildInCol(children[i], i);
            return g;
        }
    }

    public class PELMETRAGridLength
    {
        public static GridLength Auto
        {
            get { return GridLength.Auto; }
        }

        public static GridLength Star
        {
            get { return new GridLength(1, GridUnitType.Star); }
        }
    }
}
