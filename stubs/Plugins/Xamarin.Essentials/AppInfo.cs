// Stand-in for Xamarin.Essentials AppInfo (the served portable build throws on this platform).
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's identity: the MilaTor assembly's version, as the package version on a phone.
    /// </summary>
    public static class AppInfo
    {
        public static Version Version
        {
            get
            {
                var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "MilaTor")
                          ?? Assembly.GetEntryAssembly();
                return app?.GetName().Version;
            }
        }
    }
}
