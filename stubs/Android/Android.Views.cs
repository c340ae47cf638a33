// Stand-in for Android.Views as MilaTor.Droid uses it: View, ViewGroup, IViewParent, MotionEvent.
using Android.Content;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8,
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class MotionEvent : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public IViewParent Parent { get; internal set; }

        public ViewStates Visibility { get; set; } = ViewStates.Visible;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            return false;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public virtual void AddView(View child)
        {
            child.Parent = this;
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
            }
        }
    }
}
