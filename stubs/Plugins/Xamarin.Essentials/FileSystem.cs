// Stand-in for Xamarin.Essentials FileSystem (the served portable build throws on this platform).
using System;
using System.Diagnostics;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's private files folder: MILATOR_DATA when it is set, otherwise a folder of this run
    /// under the temp directory. It is created on first use.
    /// </summary>
    public static class FileSystem
    {
        static readonly Lazy<string> appDataDirectory = new Lazy<string>(() =>
        {
            var dir = Environment.GetEnvironmentVariable("MILATOR_DATA");
            if (string.IsNullOrWhiteSpace(dir))
                dir = Path.Combine(Path.GetTempPath(), "MilaTor", "run-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            // As on Android, SpecialFolder.Personal is this folder too (.NET on Linux takes it from XDG_DOCUMENTS_DIR).
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", dir);
            return dir;
        });

        public static string AppDataDirectory => appDataDirectory.Value;
    }
}
