// Stand-in for Plugin.FirebasePushNotification: the members MilaTor.Droid calls (Initialize hands out a first
// token, as Firebase does at the start), plus the two calls by which the device stand-in delivers
// what Firebase would (a push message, a new token).
// This project cannot see the Android stand-in, so the Android types of the real signatures
// (Context, NotificationImportance) are taken as object.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public interface IFirebasePushNotification
    {
        string Token { get; }

        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager Instance = new FirebasePushNotificationManager();

        public static string DefaultNotificationChannelId { get; set; } = "FirebasePushNotificationChannel";

        /// <summary>An Android.App.NotificationImportance.</summary>
        public static object DefaultNotificationChannelImportance { get; set; }

        /// <summary>
        /// Initialize(Context, bool resetToken). As Firebase does when the app starts, it hands out a
        /// generated token once the caller's current work on its thread is done (OnTokenRefresh).
        /// </summary>
        public static void Initialize(object context, bool resetToken)
        {
            (SynchronizationContext.Current ?? new SynchronizationContext()).Post(_ => DeliverToken(Guid.NewGuid().ToString("N")), null);
        }

        public string Token { get; private set; }

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        /// <summary>Device stand-in: a push message arrives with this data.</summary>
        public static void DeliverMessage(IDictionary<string, object> data)
        {
            Instance.OnNotificationReceived?.Invoke(Instance, new FirebasePushNotificationDataEventArgs(data));
        }

        /// <summary>Device stand-in: Firebase hands out a new token.</summary>
        public static void DeliverToken(string token)
        {
            Instance.Token = token;
            Instance.OnTokenRefresh?.Invoke(Instance, new FirebasePushNotificationTokenEventArgs(token));
        }
    }
}
