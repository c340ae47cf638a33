// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes: the calls MilaTor.Droid makes. Each prints what
// it receives to the console instead of sending it to App Center.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine("AppCenter.Start " + appSecret + " [" + string.Join(", ", services.Select(s => s.Name)) + "]");
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            return properties == null ? "" : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.WriteLine("Analytics.TrackEvent " + name + " {" + AppCenter.Format(properties) + "}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        /// <summary>Raised with what TrackError printed (the device shows it).</summary>
        public static event Action<string> Tracked;

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            string report = exception.GetType().Name + ": " + exception.Message + " {" + AppCenter.Format(properties) + "}";
            Console.WriteLine("Crashes.TrackError " + report);
            Tracked?.Invoke(report);
        }
    }
}
