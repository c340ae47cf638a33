using System;
using System.IO;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Xamarin.Essentials;

namespace MilaTor.Scripts
{
    /// <summary>
    /// Unpacks a course zip that the downloader saved in the app's files and finds its start page.
    /// </summary>
    public static class UnzipCourseManager
    {
        /// <summary>
        /// Extracts {AppData}/{zipName} into a folder of the same name without ".zip"; returns that
        /// folder, or an empty string when the zip is missing or cannot be read.
        /// </summary>
        public static Task<string> UnzipCourse(string zipName)
        {
            return Task.Run(() =>
            {
                try
                {
                    var zipPath = Path.Combine(FileSystem.AppDataDirectory, zipName);
                    var target = Path.Combine(FileSystem.AppDataDirectory, Path.GetFileNameWithoutExtension(zipName));
                    new FastZip().ExtractZip(zipPath, target, null);
                    return target;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("\tERROR: " + ex.Message);
                    return string.Empty;
                }
            });
        }

        /// <summary>
        /// The start page of an unpacked course.
        /// </summary>
        public static string OpenCourse(string name)
        {
            return Path.Combine(FileSystem.AppDataDirectory, name, "index_lms_html5.html");
        }
    }
}
