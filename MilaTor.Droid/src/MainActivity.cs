/*
 * Hosts the Xamarin.Forms app as the launcher activity. OnCreate sets the tab and toolbar layouts,
 * runs the base setup, then initializes the current-activity, Essentials, Forms and cached-image
 * plugins before loading App. After that it starts AppCenter, asks MainApplication to set up
 * Firebase push handling, and calls App.Initialize. Permission results are passed on to
 * Essentials, and SetOrientation lets callers fix the screen orientation.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Runtime;

using FFImageLoading.Forms.Platform;

using MilaTor.Resources;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using Plugin.FirebasePushNotification;


using Xamarin.Essentials;


namespace MilaTor.Droid
{
    [Activity(Label = "Northwind Training Center", MainLauncher = true, Icon = "@mipmap/icon", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Assigned before base.OnCreate so that the Forms activity uses these layouts for its
            // tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            CachedImageRenderer.Init(false);
            CachedImageRenderer.InitImageViewHandler();

            LoadApplication(new App());
            AppCenter.Start("android=" + AppCenterConfiguration.AndroidAppCenterSecret, typeof(Analytics), typeof(Crashes));

            (Application as MainApplication).InitFirebase();
            App.Initialize();

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials must receive the result so that its pending permission requests can
            // complete.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public void SetOrientation(ScreenOrientation orientation)
        {
            this.RequestedOrientation = orientation;
        }
    }
}
