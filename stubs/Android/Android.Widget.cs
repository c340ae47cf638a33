// Stand-in for Android.Widget as MilaTor.Droid uses it: Button (Click) and RelativeLayout.LayoutParams.
// PerformClick is how the device taps the button.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class Button : View
    {
        public Button(Context context) : base(context)
        {
        }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}
