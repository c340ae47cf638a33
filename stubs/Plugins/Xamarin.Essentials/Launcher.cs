// Stand-in for Xamarin.Essentials Launcher (the served portable build throws on this platform).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Hands a link to "another app". Here every opened URI is recorded, in order, so the device
    /// stand-in can show what the app opened; Opened is raised for each.
    /// </summary>
    public static class Launcher
    {
        static readonly List<Uri> opened = new List<Uri>();

        public static event EventHandler<Uri> Opened;

        public static IReadOnlyList<Uri> OpenedUris
        {
            get { lock (opened) return opened.ToArray(); }
        }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            lock (opened)
                opened.Add(uri);
            Opened?.Invoke(null, uri);
            return Task.CompletedTask;
        }
    }
}
