// Stand-in for Xamarin.Essentials Launcher (the served portable build throws on this platform).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Hands a link to "another app": Opened is raised for each URI, so the device stand-in can
    /// show what the app opened.
    /// </summary>
    public static class Launcher
    {
        public static event EventHandler<Uri> Opened;

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Opened?.Invoke(null, uri);
            return Task.CompletedTask;
        }
    }
}
