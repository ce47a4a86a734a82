/*
 * A class holding only an empty constructor, with no state.
 */
using TorlaDex.Model;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls.PELMETRAMenu
{
	public class PELMETRAMenuView
	{
		public PELMETRAMenuView()
		{
		}
	}
}
