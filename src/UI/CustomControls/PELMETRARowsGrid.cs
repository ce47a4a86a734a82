/*
 * A grid with one row per given height, in argument order.
 */
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
	public class PELMETRARowsGrid : Grid
	{
		public PELMETRARowsGrid(params GridLength[] widths)
		{
			foreach (GridLength len in widths)
				RowDefinitions.Add(new RowDefinition() { Height = len });
		}
	}
}
