/*
 * Feeds a button's touch and generic motion events into a gesture detector, so the element
 * receives swipe callbacks through the shared listener.
 */
using Android.Content;
using Android.Views;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PELMETRAImageButton), typeof(TorlaDex.Droid.PELMETRAImageButtonRenderer))]
namespace TorlaDex.Droid
{
	public class PELMETRAImageButtonRenderer : ButtonRenderer
	{
		private readonly PELMETRAGesturesListener _listener;
		private readonly GestureDetector _detector;
		public PELMETRAImageButtonRenderer()
		{
			_listener = new PELMETRAGesturesListener();
			_detector = new GestureDetector(_listener);
		}
		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);
			// No width or tap target is assigned here, so edge taps and plain taps never reach the
			// element; only swipes do.
			_listener.swipeable = e.NewElement as ISwipeAble;
			_listener.downable = e.NewElement as IDownTapAble;
			// Handlers are removed when the element goes away and added on first attach, so a swap
			// between two elements keeps a single subscription.
			if (e.NewElement == null)
			{
				GenericMotion -= HandleGenericMotion;
				Touch -= HandleTouch;
			}
			if (e.OldElement == null)
			{
				GenericMotion += HandleGenericMotion;
				Touch += HandleTouch;
			}
		}
		private void HandleTouch(object sender, TouchEventArgs e)
		{
			_detector.OnTouchEvent(e.Event);
		}
		private void HandleGenericMotion(object sender, GenericMotionEventArgs e)
		{
			_detector.OnTouchEvent(e.Event);
		}
	}
}
