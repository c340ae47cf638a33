/*
 * Serves as the Xamarin.Forms dependency for ILaunchOfflineContent and opens WebViewActivity with
 * the course item serialized as JSON under "data". The activity treats a missing "isCourse" extra
 * as true.
 */
using Android.App;
using Android.Content;
using MilaTor.Models;
using MilaTor.Scripts;
using Newtonsoft.Json;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(MilaTor.Droid.Activities.LaunchOfllineActivity))]
namespace MilaTor.Droid.Activities
{
    internal class LaunchOfllineActivity : ILaunchOfflineContent
    {
        public static CourseItem _item;
        public void LaunchActivityInAndroid(CourseItem courseItem)
        {
            try
            {
                var activity = Application.Context;
                var intent = new Intent(activity, typeof(WebViewActivity));
                intent.PutExtra("data", JsonConvert.SerializeObject(courseItem));
                // NewTask is needed because the application context starts the activity, not an
                // activity.
                intent.AddFlags(ActivityFlags.NewTask);
                activity.StartActivity(intent);
            }
            catch (Exception exc)
            {
                Console.WriteLine("\tERROR: " + exc.Message);
            }
        }
    }
}
