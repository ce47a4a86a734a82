/*
 * Turns off keyboard text suggestions on the native picker control, setting the input type only
 * when the renderer first gets an element.
 */
using Android.Content;
using Android.Text;
using TorlaDex.UI;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PELMETRAPicker), typeof(TorlaDex.Droid.PELMETRAPickerRendererDroid))]
namespace TorlaDex.Droid
{
	public class PELMETRAPickerRendererDroid : PickerRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
		{
			base.OnElementChanged(e);
			if(e.OldElement == null) {
				Control.InputType = InputTypes.TextFlagNoSuggestions;
			}
		}
	}
}
