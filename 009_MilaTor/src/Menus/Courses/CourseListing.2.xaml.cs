using Xamarin.Forms;

namespace MilaTor.Menus.Courses
{
    public partial class CourseListing : ContentView
    {

        /// <summary>
        /// Five states a course download can be in; the enum itself sets no order between them.
        /// </summary>
        public enum DownloadState { IDLE, AWAITING, DOWNLOADING, COMPLETE, FAILED }

    }
}
