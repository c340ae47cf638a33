// Stand-in for Android.App as 010 uses it: Application, Activity, the manifest attributes and
// notifications. NotificationManager.Notify shows the notification on the phone's screen
// (Android.StandIn.Phone, event "notification").
using System;
using System.Collections.Generic;
using System.Linq;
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
        private int _layout;

        public Intent Intent { get; set; }

        public Application Application { get; internal set; }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        /// <summary>The views found so far in the content view (the device reads them).</summary>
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

        public void SetContentView(int layoutResID)
        {
            _layout = layoutResID;
            _views.Clear();
        }

        /// <summary>No layout is inflated: a view asked for by id is made on first use, as the layout would hold it.</summary>
        public T FindViewById<T>(int id) where T : Android.Views.View
        {
            if (_layout == 0)
            {
                return null;
            }
            if (!_views.TryGetValue(id, out Android.Views.View view))
            {
                view = (Android.Views.View)Activator.CreateInstance(typeof(T), this);
                view.Id = id;
                _views[id] = view;
            }
            return view as T;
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
            Id = id;
            Name = name?.ToString();
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public int LightColor { get; set; }
    }

    /// <summary>What NotificationCompat.Builder builds; the fields the builder was given.</summary>
    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }

        public string ChannelId { get; internal set; }

        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public int Priority { get; internal set; }

        public int Color { get; internal set; }

        public int SmallIcon { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public override string ToString()
        {
            return Title + ": " + Text;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        public IReadOnlyCollection<NotificationChannel> NotificationChannels
        {
            get { lock (_channels) return _channels.Values.ToList(); }
        }

        /// <summary>As on Android, an existing channel is kept.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                if (!_channels.ContainsKey(channel.Id))
                {
                    _channels[channel.Id] = channel;
                }
            }
        }

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            Android.StandIn.Phone.Post("notification", notification.ToString(), notification);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Intent = intent };
        }
    }
}
