// Stand-in for Android.Content, .Content.PM and .Content.Res as MilaTor.Droid uses them. StartActivity
// goes to the phone (Android.StandIn.Phone), which creates the activity and runs its OnCreate.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        private static readonly Resources _resources = new Resources();

        public virtual Resources Resources => _resources;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name == NotificationService ? NotificationManager.Instance : null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Android.StandIn.Phone.StartActivity(this, intent);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>The activity class the intent starts.</summary>
        public Type Component { get; }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out object value) ? value as string : null;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return _extras.TryGetValue(name, out object value) && value is bool b ? b : defaultValue;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
    }
}
