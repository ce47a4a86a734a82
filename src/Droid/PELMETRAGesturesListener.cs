/*
 * Turns detected gestures into callbacks on the control interfaces the owning renderer assigns:
 * taps near the left or right edge, any single tap, and horizontal flings.
 */
using System;
using Android.Views;
using TorlaDex.UI.CustomControls;

namespace TorlaDex.Droid
{
	public class PELMETRAGesturesListener : Android.Views.GestureDetector.SimpleOnGestureListener
	{
		public IDownTapAble downable;
		public ISwipeAble swipeable;
		public IRightLeftTappable rlTapable;

		public Func<double> Width { get; internal set; }
		public override bool OnSingleTapUp(MotionEvent e)
		{
			float x = e.GetX() / Android.App.Application.Context.Resources.DisplayMetrics.Density;
			double width = Width?.Invoke() ?? 0;
			if (width > 0) {
				// With a width of 400, taps at x >= 360 go right and x <= 40 go left; OnTap then
				// fires for every tap, edge or not.
				if (x >= width * 0.9) {
					rlTapable?.OnRightTap?.Invoke();
				}
				else if (x <= width * 0.1) {
					rlTapable?.OnLeftTap?.Invoke();
				}
			}
			rlTapable?.OnTap?.Invoke();
			return base.OnSingleTapUp(e);
		}
		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			Console.WriteLine("OnFling");
			if (Math.Abs(velocityY) > Math.Abs(velocityX)) {
				// Mostly vertical fling: not a horizontal swipe.
			}
			else if (velocityX < 0) {
				swipeable?.OnLeftSwipe?.Invoke();
			}
			else {
				swipeable?.OnRightSwipe?.Invoke();
			}
			return base.OnFling(e1, e2, velocityX, velocityY);
		}
	}
}
