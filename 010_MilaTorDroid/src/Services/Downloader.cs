using System;
using System.IO;
using System.Net.Http;
using MilaTor.Scripts;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(MilaTor.Droid.Services.Downloader))]
namespace MilaTor.Droid.Services
{
    /// <summary>
    /// Saves a file from a URL into the app's data folder and tells the listeners whether it was saved.
    /// </summary>
    public class Downloader : IDownloader
    {
        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        public void DownloadCourse(string url, string id)
        {
            Download(url, id, DownloadType.COURSE);
        }

        public void DownloadMessageThread(string url, string trainer)
        {
            Download(url, trainer, DownloadType.MESSAGE_THREAD);
        }

        async void Download(string url, string id, DownloadType downloadType)
        {
            bool saved = false;
            try
            {
                using (var client = new HttpClient())
                {
                    var bytes = await client.GetByteArrayAsync(url);
                    File.WriteAllBytes(Path.Combine(FileSystem.AppDataDirectory, Path.GetFileName(new Uri(url).LocalPath)), bytes);
                    saved = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            OnFileDownloaded?.Invoke(this, new DownloadEventArgs(saved, downloadType, id));
        }
    }
}
