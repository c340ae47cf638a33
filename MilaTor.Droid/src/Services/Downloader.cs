using System;
using MilaTor.Scripts;

[assembly: Xamarin.Forms.Dependency(typeof(MilaTor.Droid.Services.Downloader))]
namespace MilaTor.Droid.Services
{
    /// <summary>
    /// The platform's downloader: CoursesPage listens to OnFileDownloaded. Nothing asks it for a
    /// download, so the downloads are not implemented.
    /// </summary>
    public class Downloader : IDownloader
    {
        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        public void DownloadCourse(string url, string id)
        {
            throw new NotImplementedException();
        }

        public void DownloadMessageThread(string url, string trainer)
        {
            throw new NotImplementedException();
        }
    }
}
