using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using IdentityModel.Client;

using Newtonsoft.Json;

using ICSharpCode.SharpZipLib.Zip;
using static TorsaNor.ScormContentPlayer.api.model.ActivityResultSchema;
using Xamarin.Essentials;

namespace MilaTor.Scripts
{
    public class CourseManager
    {
        /// <summary>
        /// The file sits in the app's private data directory, so it lasts between launches and
        /// every save replaces it whole.
        /// </summary>
        private readonly string offlineCoursePath = Path.Combine(FileSystem.AppDataDirectory, "offlineCourses.json");
        private static string baseUri = "http://dev.portal.example/ScormEngineInterface/api/v1/";

        // Local course list stuff
        private string username = "<username>", password = "<password>";


        public List<CourseData> fullCourseList = new List<CourseData>();
        public List<CourseData> offlineCourseList = new List<CourseData>();
        /// <summary>
        /// Sample courses share the same two "70" strings; the last three have a second date
        /// earlier than the first.
        /// </summary>
        public CourseData[] defaultCourses = new CourseData[]{
            // Example course data for testing purposes
           new CourseData("Course 1", "01/01/2017", "06/01/2019", "70", "70", new DateTime(2022,1,1), new DateTime(2022, 1, 1)),
           new CourseData("Course 2", "03/01/2019", "09/01/2019", "70", "70", new DateTime(2022,3,1), new DateTime(2022, 3, 1)),
           new CourseData("Course 3", "06/01/2019", "12/01/2019", "70", "70", new DateTime(2022,6,1), new DateTime(2022, 6, 1)),
           new CourseData("Course 4", "01/01/2017", "06/01/2017", "70", "70", new DateTime(2019, 1, 1), new DateTime(2017, 6, 1)),
           new CourseData("Course 5", "03/01/2017", "09/01/2017", "70", "70", new DateTime(2020, 3, 1), new DateTime(2017, 9, 1)),
            new CourseData("Course 6", "06/01/2018", "12/01/2018", "70", "70", new DateTime(2019, 1, 1), new DateTime(2018, 12, 1)),
        };


        public CourseListSchema OnlineCourseList;

        /// <summary>
        /// Waits for the web request manager to finish, then always returns the sample courses,
        /// never data from that request.
        /// </summary>
        public async Task<CourseData[]> FetchCourseData()
        {
            await App.webRequestManager.GetDataAsync();
            return defaultCourses;
        }

        /// <summary>
        /// Saves the currently loaded offline course data to JSON and writes to the file stored in offlineCoursePath
        /// NOTE: Failure to write to file has never been encountered and no testing has been done in further debugging.
        /// </summary>
        /// <returns>True if file save was successful</returns>
        public bool SaveOfflineCourseData()
        {
            // Any exception from serializing or writing is swallowed and turned into false, so
            // callers only learn success or failure.
            try
            {
                var data = JsonConvert.SerializeObject(offlineCourseList, Formatting.Indented);
                File.WriteAllText(offlineCoursePath, data);
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Loads CourseData from offline file which is stored in offlineCoursePath.
        /// </summary>
        /// <returns>Returns the loaded courses as an array.</returns>
        public CourseData[] LoadOfflineCourseData()
        {
            // Throws if the file is missing or unreadable; a file holding only "null" leaves
            // offlineCourseList null and the next line throws.
            offlineCourseList = JsonConvert.DeserializeObject<List<CourseData>>(File.ReadAllText(offlineCoursePath));
            return offlineCourseList.ToArray();
        }

        /// <summary>
        /// Overwrites the saved offline file with the sample courses, so any stored offline list is
        /// lost.
        /// </summary>
        public void TestJsonFeatures()
        {
            List<CourseData> testCourseData = new List<CourseData>();
            for (int i = 0; i < defaultCourses.Length; i++)
            {
                testCourseData.Add(defaultCourses[i]);
            }
            var data = JsonConvert.SerializeObject(testCourseData, Formatting.Indented);
            File.WriteAllText(offlineCoursePath, data);
            Console.WriteLine(data);
            CourseData[] loadedData = LoadOfflineCourseData();
            Console.WriteLine(loadedData.Length);
            // Assumes at least one course loaded; an empty sample array would throw here.
            Console.WriteLine(loadedData[0].Name);
        }
    }
}
