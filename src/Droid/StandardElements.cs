/*
 * Defines horizontal and vertical Android scroll views that turn on FillViewport in their
 * constructors, so their content is stretched to fill the visible area.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

namespace TorlaDex
{
    public class E2KHScrollView : HorizontalScrollView
    {
        public E2KHScrollView(Context c) : base(c)
        {
            FillViewport = true;
        }
    }

    public class E2KVScrollView : ScrollView
    {
        public E2KVScrollView(Context c) : base(c)
        {
            FillViewport = true;
        }
    }
}
