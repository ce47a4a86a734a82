/*
 * Callbacks a control runs on right or left swipes.
 */
using System;

namespace TorlaDex.UI.CustomControls {
    public interface ISwipeAble {
        Action OnRightSwipe { get; set; }
        Action OnLeftSwipe { get; set; }
    }
}
