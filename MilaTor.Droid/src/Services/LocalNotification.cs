using Android.App;
using Android.Content;
using MilaTor.Scripts.Firebase;

[assembly: Xamarin.Forms.Dependency(typeof(MilaTor.Droid.Services.LocalNotification))]
namespace MilaTor.Droid.Services
{
    /// <summary>
    /// Shows a notification from the device itself, on the channel the push messages use.
    /// </summary>
    public class LocalNotification : ILocalNotification
    {
        public void SendLocalNotification()
        {
            var context = Application.Context;
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            var notification = new AndroidX.Core.App.NotificationCompat.Builder(context, MainApplication.PRIMARY_CHANNEL)
                .SetContentTitle("Northwind Training Center")
                .SetContentText("Notifications are working.")
                .SetAutoCancel(true)
                .Build();
            notificationManager.Notify(0, notification);
        }
    }
}
