namespace MilaTor.Droid
{
    /// <summary>
    /// Stand-in App Center settings for the Android app: the app secret given to AppCenter.Start, and
    /// whether this is a production build (which turns the notification analytics events off).
    /// </summary>
    public static class AppCenterConfiguration
    {
        public const string AndroidAppCenterSecret = "00000000-0000-0000-0000-000000000000";

        public const bool IsProd = false;
    }
}
