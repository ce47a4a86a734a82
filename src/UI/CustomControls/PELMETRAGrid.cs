/*
 * Builds Grids from lists of column widths and row heights: static factories return a new plain
 * Grid, and instance methods append definitions to an existing PELMETRAGrid. Each GridLength
 * becomes one definition in argument order, and an empty list adds none.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRAGrid : Grid
    {
        /// <summary>
        /// Returns a plain Grid, not a PELMETRAGrid, so AddColumns and AddRows are not available on
        /// the result.
        /// </summary>
        public static Grid GetColumnsGrid(params GridLength[] widths)
        {
            Grid g = new Grid();
            foreach (GridLength f in widths)
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = f });
            return g;
        }

        public static Grid GetRowsGrid(params GridLength[] heights)
        {
            Grid g = new Grid();
            foreach (GridLength f in heights)
                g.RowDefinitions.Add(new RowDefinition() { Height = f });
            return g;
        }

        public static Grid GetGrid(GridLength[] widths, GridLength[] heights)
        {
            Grid g = new Grid();
            foreach (GridLength f in widths)
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = f });
            foreach (GridLength f in heights)
                g.RowDefinitions.Add(new RowDefinition() { Height = f });
            return g;
        }

        /// <summary>
        /// Appends after existing columns; a grid with one column given two widths ends up with
        /// three.
        /// </summary>
        public void AddColumns(params GridLength[] widths)
        {
            foreach (GridLength f in widths)
                ColumnDefinitions.Add(new ColumnDefinition() { Width = f });
        }

        public void AddRows(params GridLength[] heights)
        {
            foreach (GridLength f in heights)
                RowDefinitions.Add(new RowDefinition() { Height = f });
        }
    }
}
