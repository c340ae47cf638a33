// Stand-in for AndroidX AppCompat (AppCompatActivity, ActionBar, Toolbar) and
// AndroidX.Core.App.NotificationCompat as MilaTor.Droid uses them.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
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

        public void SetNavigationIcon(int resId)
        {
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
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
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
                return this;
            }

            public Builder SetStyle(Style style)
            {
                return this;
            }

            public Builder SetPriority(int priority)
            {
                return this;
            }

            public Builder SetColor(int argb)
            {
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }
}
