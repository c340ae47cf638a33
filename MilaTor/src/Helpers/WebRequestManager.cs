using System.Linq;
using System.Threading.Tasks;
using MilaTor.Scripts;

namespace MilaTor.Helpers
{
    /// <summary>
    /// Gets course data for the course screens' update and sample paths: the first course the
    /// app has stored locally from the server, or null when none is stored yet.
    /// </summary>
    public class WebRequestManager
    {
        public async Task<CourseData> GetDataAsync()
        {
            if (App.Database == null)
                return null;

            var stored = await App.Database.GetCourseDataAsync();
            var first = stored?.FirstOrDefault();
            return first == null ? null : new CourseData(first);
        }
    }
}
