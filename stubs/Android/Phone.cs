// Stand-in for the Android OS's side of an app's life (not an Android API): it starts the app as
// Android does (Launch), creates activities for StartActivity and runs their OnCreate (pausing the one below,
// which resumes when the new one finishes), and keeps the
// "screen log": everything that would show on the phone besides the Forms pages (notifications,
// started and finished activities, opened links, crashes, quit). stubs/Device prints the log;
// tests read it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.StandIn
{
    public static class Phone
    {
        private static readonly List<Event> _events = new List<Event>();
        private static readonly List<Activity> _activities = new List<Activity>();

        /// <summary>One entry of the screen log.</summary>
        public class Event
        {
            /// <summary>"notification", "activity" (started), "finish" (activity finished), "uri" (link opened), "crash", "quit".</summary>
            public string Kind { get; internal set; }

            public string Text { get; internal set; }

            public override string ToString()
            {
                return Kind + ": " + Text;
            }
        }

        public static IReadOnlyList<Event> Events
        {
            get { lock (_events) return _events.ToList(); }
        }

        public static Activity CurrentActivity
        {
            get { lock (_activities) return _activities.LastOrDefault(); }
        }

        public static void Post(string kind, string text)
        {
            lock (_events)
            {
                _events.Add(new Event { Kind = kind, Text = text });
            }
        }

        /// <summary>
        /// Starts the app in the given assembly as Android does: creates its [Application] class
        /// through the (IntPtr, JniHandleOwnership) constructor, calls OnCreate, then starts the
        /// activity marked MainLauncher. Runs on the main thread and returns once that activity's
        /// OnCreate has run.
        /// </summary>
        public static Application Launch(Assembly apk)
        {
            Type[] types = apk.GetTypes();
            Type appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            Type launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Application app = null;
            Looper.MainLooper.Run(() =>
            {
                app = appType == null
                    ? new Application()
                    : (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                app.OnCreate();
                app.StartActivity(new Intent(app, launcher).AddFlags(ActivityFlags.NewTask));
            });
            Looper.MainLooper.RunAsync(() => { }).Wait();
            return app;
        }

        /// <summary>Back key: the foreground activity's OnBackPressed, on the main thread.</summary>
        public static void Back()
        {
            Looper.MainLooper.Post(() => CurrentActivity?.OnBackPressed());
        }

        internal static void StartActivity(Context from, Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.Application = (Application)Application.Context;
                CurrentActivity?.PerformPause();
                lock (_activities)
                {
                    _activities.Add(activity);
                }
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
                string label = intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label;
                Post("activity", intent.Component.Name + (label == null ? "" : " \"" + label + "\""));
                activity.PerformCreate(null);
            });
        }

        /// <summary>A finished activity goes; the one below it, if it was on top, comes back (OnResume).</summary>
        internal static void Destroy(Activity activity)
        {
            bool wasOnTop = activity == CurrentActivity;
            lock (_activities)
            {
                _activities.Remove(activity);
            }
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = CurrentActivity;
            if (wasOnTop)
            {
                activity.PerformPause();
            }
            activity.PerformDestroy();
            Post("finish", activity.GetType().Name);
            if (wasOnTop)
            {
                CurrentActivity?.PerformResume();
            }
        }
    }
}
