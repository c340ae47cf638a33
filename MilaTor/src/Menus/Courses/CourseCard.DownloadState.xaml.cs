using Xamarin.Forms;

namespace MilaTor.Menus.Courses
{
    public partial class CourseCard : ContentView
    {
        /// <summary>
        /// Offline-availability states a course card can be in; names stand as declared.
        /// </summary>
        public enum DownloadState { IDLE, AWAITING, DOWNLOADING, COMPLETE, FAILED };
    }
}
