using System;

namespace MilaTor.Scripts
{
    /// <summary>
    /// EventArgs class used by Downloader.cs. Does not store the FilePath of the file that was saved
    /// as this object should alert the listener that it is time to go to the location where the file 
    /// was saved, so the file path can be stored locally by the listener (The ViewModel).
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        public string DownloadId;
        public bool FileSaved;
        /// <summary>
        /// Stays UNKNOWN only if no constructor sets it, and the single constructor always
        /// overwrites it.
        /// </summary>
        public DownloadType DownloadType = DownloadType.UNKNOWN;
        /// <summary>
        /// The id is optional and left null when the caller gives none.
        /// </summary>
        public DownloadEventArgs(bool fileSaved, DownloadType dlType, string id = null)
        {
            FileSaved = fileSaved;
            DownloadType = dlType;
            DownloadId = id;
        }
    }
}
