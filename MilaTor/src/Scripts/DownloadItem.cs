/*
 * Holds a download entry's settable Title string and nothing else.
 */
namespace MilaTor.Scripts
{
    public class DownloadItem
    {
        public string Title { get; set; }

    }
}
