/*
 * A horizontal row with a Switch followed by a Label. Changed re-raises the switch's Toggled event
 * with the Switch as sender. Because IsToggled writes straight to the switch, setting it from code
 * can also raise Changed.
 */
using System;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
	public class PELMETRALabeledSwitch : StackLayout
	{
		public event EventHandler Changed;

		public bool IsToggled { get => swSwitch.IsToggled; set => swSwitch.IsToggled = value; }

		public Switch swSwitch { get; } = new Switch();
		public Label lblLabel { get; } = new Label();

		public PELMETRALabeledSwitch(bool isToggled, string label)
		{
			Orientation = StackOrientation.Horizontal;
			// The initial value is set before the handler is attached, so construction never
			// raises Changed.
			swSwitch.IsToggled = isToggled;
			swSwitch.Toggled += Sw_Toggled;
			Children.Add(swSwitch);
			lblLabel.Text = label;
			Children.Add(lblLabel);
		}

		private void Sw_Toggled(object sender, ToggledEventArgs e)
		{
			Changed?.Invoke(sender, e);
		}
	}
}
