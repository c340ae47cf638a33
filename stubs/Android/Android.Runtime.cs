// Stand-in for Android.Runtime, plus the namespaces MilaTor.Droid imports but takes nothing from
// (Android.Util, Android.Gms.Common): each gets one placeholder type so the using compiles.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    /// <summary>Placeholder: MainApplication imports Android.Util and uses nothing from it.</summary>
    public static class Log
    {
    }
}

namespace Android.Gms.Common
{
    /// <summary>Placeholder: MainApplication imports Android.Gms.Common and uses nothing from it.</summary>
    public class GoogleApiAvailability
    {
    }
}
