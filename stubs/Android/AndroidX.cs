// Stand-in for AndroidX AppCompat (AppCompatActivity, ActionBar, Toolbar) and
// AndroidX.Core.App.NotificationCompat as 010 uses them.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        public bool DisplayHomeAsUpEnabled { get; private set; }

        public bool HomeButtonEnabled { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUpEnabled = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar();
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public int NavigationIcon { get; private set; }

        public void SetNavigationIcon(int resId)
        {
            NavigationIcon = resId;
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public const int PriorityHigh = 1;

        public class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                return this;
            }

            public Builder SetPriority(int priority)
            {
                _notification.Priority = priority;
                return this;
            }

            public Builder SetColor(int argb)
            {
                _notification.Color = argb;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }
}
