/*
 * Callbacks for a plain tap and for right and left taps.
 */
using System;

namespace TorlaDex.UI.CustomControls {
    public interface IRightLeftTappable {
        Action OnTap { get; set; }
        Action OnRightTap { get; set; }
        Action OnLeftTap { get; set; }
    }
}
