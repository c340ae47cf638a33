using System;

namespace MilaTor.Droid
{
    /// <summary>
    /// App Center settings for the Android app, read from the environment: APPCENTER_ANDROID_SECRET
    /// (the app secret given to AppCenter.Start) and APPCENTER_IS_PROD ("true" on a production
    /// build, which turns the notification analytics events off).
    /// </summary>
    public static class AppCenterConfiguration
    {
        public static string AndroidAppCenterSecret => Environment.GetEnvironmentVariable("APPCENTER_ANDROID_SECRET") ?? "00000000-0000-0000-0000-000000000000";

        public static bool IsProd => string.Equals(Environment.GetEnvironmentVariable("APPCENTER_IS_PROD"), "true", StringComparison.OrdinalIgnoreCase);
    }
}
