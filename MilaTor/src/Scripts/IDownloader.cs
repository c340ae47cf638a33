using System;

namespace MilaTor.Scripts
{
    /// <summary>
    /// The handler takes course download args, while the event below uses
    /// EventHandler&lt;DownloadEventArgs&gt;.
    /// </summary>
    public delegate void DownloadEventHandler(object sender, DownloadCourseEventArgs args);

    public interface IDownloader
    {
        void DownloadCourse(string url, string id);
        void DownloadMessageThread(string url, string trainer);
        event EventHandler<DownloadEventArgs> OnFileDownloaded;
    }

    /// <summary>
    /// UNKNOWN is -1, so the default value 0 means COURSE.
    /// </summary>
    public enum DownloadType
    {
        UNKNOWN = -1,
        COURSE = 0,
        MESSAGE_THREAD = 1
    }

}
