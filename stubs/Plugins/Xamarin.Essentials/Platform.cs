// Stand-in for Xamarin.Essentials Platform, the Android entry points MilaTor.Droid calls.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// On Android Essentials keeps the current activity and forwards permission answers. The
    /// stand-ins here need neither, so both calls only take their arguments (object and Array,
    /// since this project sits below the Android stand-in and cannot name its types).
    /// </summary>
    public static class Platform
    {
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}
