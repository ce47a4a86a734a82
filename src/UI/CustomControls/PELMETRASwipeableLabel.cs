/*
 * Label that holds left and right swipe callbacks as settable actions.
 */
using System;
using Xamarin.Forms;

namespace TorlaDex.UI.CustomControls
{
    public class PELMETRASwipeableLabel : Label, ISwipeAble
    {
        public Action OnRightSwipe { get; set; }
        public Action OnLeftSwipe { get; set; }
    }
}
