// Stand-in for Plugin.CurrentActivity (CrossCurrentActivity): the members MilaTor.Droid calls.
// This project cannot see the Android stand-in (stubs/Android references it), so the Android
// types of the real signatures (Application, Activity, Bundle) are taken as object.
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        /// <summary>The activity in the foreground (an Android.App.Activity).</summary>
        object Activity { get; set; }

        /// <summary>Init(Application): called from MainApplication.OnCreate.</summary>
        void Init(object application);

        /// <summary>Init(Activity, Bundle): called from MainActivity.OnCreate.</summary>
        void Init(object activity, object bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        public object Activity { get; set; }

        public object Application { get; private set; }

        public void Init(object application)
        {
            Application = application;
        }

        public void Init(object activity, object bundle)
        {
            Activity = activity;
        }
    }
}
