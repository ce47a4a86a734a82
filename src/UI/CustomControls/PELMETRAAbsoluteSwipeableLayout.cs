/*
 * Layout whose children fill it, with swipe and tap callbacks kept as settable actions. On Android
 * a tap handler is only stored in OnTap; elsewhere it is wired to a tap gesture recognizer.
 */
using System;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    /// <summary>
    /// The SAME as "PELMETRAAbsoluteLayout" but also added interface for tap + swipe gesture recognition :)) this is CUTE!
    /// </summary>
    public class PELMETRAAbsoluteSwipeableLayout : PELMETRAAbsoluteLayout, ISwipeAble, IRightLeftTappable
    {
        public Action OnRightSwipe { get; set; }
        public Action OnLeftSwipe { get; set; }
        public Action OnRightTap { get; set; }
        public Action OnLeftTap { get; set; }
        public Action OnTap { get; set; }
        public void AddFillingChild(View v)
        {
            // Bounds (0,0,1,1) with AbsoluteLayoutFlags.All are proportional, so the child spans
            // the whole layout.
            Children.Add(v, new Rectangle(new Point(0, 0), new Size(1, 1)), AbsoluteLayoutFlags.All);
        }

        public void SetTapRecognizer(Action onClick)
        {
            if (Globals.OnAndriod)
            {
                this.OnTap = onClick;
                return;
            }
            var gesture = new TapGestureRecognizer();
            gesture.Command = new Command(onClick);
            // Clearing first means repeated calls leave exactly one tap recognizer.
            GestureRecognizers.Clear();
            GestureRecognizers.Add(gesture);
        }

    }
}
