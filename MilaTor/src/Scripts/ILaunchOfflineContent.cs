using MilaTor.Models;

namespace MilaTor.Scripts
{
    /// <summary>
    /// This contract has no course parameter, unlike the Android one below.
    /// </summary>
    public interface ILaunchOfflineContentIOS
    {
        void LaunchViewController();
        void EvaluateJS();
    }

    public interface ILaunchOfflineContent
    {
        /// <summary>
        /// Receives the course item that will be opened offline.
        /// </summary>
        void LaunchActivityInAndroid(CourseItem courseItem);
    }
}
