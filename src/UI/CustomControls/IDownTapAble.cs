/*
 * Lets a control expose a callback that runs when it is pressed down.
 */
using System;

namespace TorlaDex.UI.CustomControls {
    public interface IDownTapAble {
        Action OnDown { get; set; }
    }
}
