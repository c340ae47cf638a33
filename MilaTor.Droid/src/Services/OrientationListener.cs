using Android.Content.PM;
using MilaTor.Scripts;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(MilaTor.Droid.Services.OrientationListener))]
namespace MilaTor.Droid.Services
{
    /// <summary>
    /// Locks the screen orientation of the main activity.
    /// </summary>
    public class OrientationListener : IOrientationListener
    {
        static MainActivity Activity => CrossCurrentActivity.Current.Activity as MainActivity;

        public void LockLandscape()
        {
            Activity?.SetOrientation(ScreenOrientation.Landscape);
        }

        public void LockPortrait()
        {
            Activity?.SetOrientation(ScreenOrientation.Portrait);
        }

        public void UnlockOrientation()
        {
            Activity?.SetOrientation(ScreenOrientation.Unspecified);
        }
    }
}
