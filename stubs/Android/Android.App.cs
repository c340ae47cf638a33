// Stand-in for Android.App as MilaTor.Droid uses it: Application, Activity (SetContentView inflates MilaTor.Droid's
// layouts), the manifest attributes and notifications. NotificationManager.Notify shows the notification on the phone's screen
// (Android.StandIn.Phone, event "notification").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        private static Application _context;

        public Application()
        {
            _context = this;
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            _context = this;
        }

        /// <summary>The process's application object (a plain one if no app has been created).</summary>
        public static Context Context => _context ?? new Application();

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        private readonly Dictionary<int, Android.Views.View> _views = new Dictionary<int, Android.Views.View>();

        public Intent Intent { get; set; }

        public Application Application { get; internal set; }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        /// <summary>The views of the inflated content view (the device reads them).</summary>
        public IEnumerable<Android.Views.View> ContentViews => _views.Values;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// Inflates the layout that the id names in the app's Resource.Layout, from the app's
        /// Resources/layout folder beside the assemblies: the views it declares with an id, of
        /// the types its tags name.
        /// </summary>
        public void SetContentView(int layoutResID)
        {
            _views.Clear();
            Type resource = GetType().Assembly.GetTypes().First(t => t.Name == "Resource" && !t.IsNested);
            string name = resource.GetNestedType("Layout").GetFields().First(f => Equals(f.GetValue(null), layoutResID)).Name;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (XElement element in XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml")).Root.DescendantsAndSelf())
            {
                string id = (string)element.Attribute(android + "id");
                if (id != null)
                {
                    var view = (Android.Views.View)Activator.CreateInstance(ViewType(element.Name.LocalName), this);
                    view.Id = (int)resource.GetNestedType("Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
                    _views[view.Id] = view;
                }
            }
        }

        /// <summary>A layout tag's view type: a full class name, or a widget of android.widget, .webkit or .view.</summary>
        private static Type ViewType(string tag)
        {
            string[] names = tag.Contains('.') ? new[] { tag } : new[] { "android.widget." + tag, "android.webkit." + tag, "android.view." + tag };
            Type[] types = typeof(Activity).Assembly.GetTypes();
            return names.Select(n => types.FirstOrDefault(t => string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase))).First(t => t != null);
        }

        /// <summary>The view with this id in the inflated layout, or null.</summary>
        public T FindViewById<T>(int id) where T : Android.Views.View
        {
            return _views.TryGetValue(id, out Android.Views.View view) ? view as T : null;
        }

        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Looper.MainLooper.Post(() => Android.StandIn.Phone.Destroy(this));
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            OnStart();
            OnResume();
        }

        internal void PerformPause()
        {
            OnPause();
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformDestroy()
        {
            OnDestroy();
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        High = 4,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
        }

        public int LightColor { get; set; }
    }

    /// <summary>What NotificationCompat.Builder builds: the title and text the screen shows.</summary>
    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public override string ToString()
        {
            return Title + ": " + Text;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        /// <summary>Channels only group notifications on a phone; the screen shows them all.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            Android.StandIn.Phone.Post("notification", notification.ToString());
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
    }

    public class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent();
        }
    }
}
