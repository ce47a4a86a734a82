/*
 * Routes a layout's touch and generic motion events through a gesture detector whose listener
 * calls the element's swipe and edge-tap callbacks. The base constructor needs
 * MainApplication.AppContext, which is set in the application's OnCreate.
 */
using System;
using Android.Content;
using Android.Views;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PELMETRAAbsoluteLayout), typeof(TorlaDex.Droid.PELMETRAAbsoluteLayoutRenderer))]
[assembly: ExportRenderer(typeof(PELMETRAAbsoluteSwipeableLayout), typeof(TorlaDex.Droid.PELMETRAAbsoluteLayoutRenderer))]
namespace TorlaDex.Droid
{
	public class PELMETRAAbsoluteLayoutRenderer : ViewRenderer
	{
		private readonly PELMETRAGesturesListener _listener;
		private readonly GestureDetector _detector;
		public PELMETRAAbsoluteLayoutRenderer(): base(MainApplication.AppContext)
		{
			_listener = new PELMETRAGesturesListener();
			_detector = new GestureDetector(_listener);
		}
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
		{
			base.OnElementChanged(e);
			_listener.swipeable = e.NewElement as ISwipeAble;
			_listener.downable = e.NewElement as IDownTapAble;
			_listener.rlTapable = e.NewElement as IRightLeftTappable;
			// The lambda reads the element's width at tap time, so the edge zones follow layout
			// changes.
			_listener.Width = () => e.NewElement.Width;
			if (e.NewElement == null)
			{
				GenericMotion -= HandleGenericMotion;
				Touch -= HandleTouch;
			}
			// Subscribing only on first attach keeps a single handler pair across element swaps.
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
