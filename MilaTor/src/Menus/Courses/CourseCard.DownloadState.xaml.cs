using Xamarin.Forms;

namespace MilaTor.Menus.Courses
{
    public partial class CourseCard : ContentView
    {
        /// <summary>
        /// Offline-availability states a course card can be in.
        /// </summary>
        public enum DownloadState { IDLE, AWAITING, DOWNLOADING, COMPLETE, FAILED };
    }
}
