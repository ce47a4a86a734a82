/*
 * A grid with one column per given width, in argument order.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
	public class PELMETRAColumnsGrid : Grid
	{
		public PELMETRAColumnsGrid(params GridLength[] widths)
		{
			foreach (GridLength len in widths)
				ColumnDefinitions.Add(new ColumnDefinition() { Width = len });
		}
	}
}
