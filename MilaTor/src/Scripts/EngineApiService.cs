using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using MilaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TrainingSystem.Domain.Configuration;
using Xamarin.Essentials;

namespace MilaTor.Scripts
{
    /// <summary>
    /// Talks to the SCORM engine named by the ScormEngineURL setting for offline courses, and keeps
    /// their files on the device: the offline player in Player/, each downloaded course in
    /// Courses/{courseId}/ with the list of the device's users enrolled in it (user.json).
    ///
    /// Engine routes, under ScormEngineURL:
    ///   GET  player                                         the offline player files (zip)
    ///   GET  courses/{courseId}/zip                         the course content (zip)
    ///   POST registrations                                  {courseId, registrationId, learner:{id, firstName, lastName}}
    ///   POST registrations/{registrationId}/playerConfiguration?courseId=  PlayerConfigurationSchema -> PlayerConfigurationResponseSchema
    ///   POST registrations/{registrationId}/results         PlayerResultsSchema
    /// </summary>
    public class EngineApiService
    {
        const string UserListFileName = "user.json";

        static readonly HttpClient httpClient = new HttpClient();

        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public static string CoursesDirectory => Path.Combine(FileSystem.AppDataDirectory, "Courses");

        static string EngineUrl(string path)
        {
            var baseUrl = TrainingKeyValues.ScormEngineURL.ToString();
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";
            return baseUrl + path;
        }

        static StringContent JsonBody(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body, jsonSettings), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Makes sure the offline player is on the device: when Player/modern.html is missing, the
        /// player files are fetched from the engine and unpacked into Player/.
        /// </summary>
        public async Task CheckForPlayerFiles()
        {
            try
            {
                if (File.Exists(Path.Combine(OfflineFileService.PlayerDirectory, "modern.html")))
                    return;

                await DownloadAndUnzip(EngineUrl("player"), OfflineFileService.PlayerDirectory);
            }
            catch (Exception ex)
            {
                Console.WriteLine("\tERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Downloads the course content and unpacks it into Courses/{courseId}/; false when it
        /// could not be fetched or unpacked.
        /// </summary>
        public async Task<bool> DownloadEngineContentFilesZip(string courseId)
        {
            try
            {
                await DownloadAndUnzip(EngineUrl("courses/" + Uri.EscapeDataString(courseId) + "/zip"), Path.Combine(CoursesDirectory, courseId));
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("\tERROR: " + ex.Message);
                return false;
            }
        }

        static async Task DownloadAndUnzip(string url, string directory)
        {
            var zipPath = Path.Combine(FileSystem.AppDataDirectory, Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                using (var response = await httpClient.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();
                    using (var file = File.Create(zipPath))
                    {
                        await response.Content.CopyToAsync(file);
                    }
                }

                Directory.CreateDirectory(directory);
                new FastZip().ExtractZip(zipPath, directory, null);
            }
            finally
            {
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
            }
        }

        /// <summary>
        /// Registers the learner for the course on the engine under the given registration id.
        /// </summary>
        public async Task RegisterCourse(string courseId, string registrationId, string companyNumber, string firstName, string lastName)
        {
            var body = new
            {
                courseId,
                registrationId,
                learner = new { id = companyNumber, firstName, lastName }
            };
            using (var response = await httpClient.PostAsync(EngineUrl("registrations"), JsonBody(body)))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// The offline player configuration of the registration (the engine's LegacyData), or
        /// null when the engine gives none.
        /// </summary>
        public async Task<string> GetPlayerConfigurationAsync(string registrationId, string courseId)
        {
            try
            {
                var request = new PlayerConfigurationSchema { RegistrationId = registrationId };
                var url = EngineUrl("registrations/" + Uri.EscapeDataString(registrationId) + "/playerConfiguration?courseId=" + Uri.EscapeDataString(courseId ?? ""));
                using (var response = await httpClient.PostAsync(url, JsonBody(request)))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;

                    var json = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<PlayerConfigurationResponseSchema>(json)?.LegacyData;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("\tERROR: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the results the offline player recorded; true when the engine took them.
        /// </summary>
        public async Task<bool> PostResultsToEngine(string registrationId, string runtimeXml)
        {
            try
            {
                var results = new PlayerResultsSchema { RegistrationId = registrationId, LegacyData = runtimeXml };
                var url = EngineUrl("registrations/" + Uri.EscapeDataString(registrationId) + "/results");
                using (var response = await httpClient.PostAsync(url, JsonBody(results)))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("\tERROR: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The downloaded courses of a user: the user's own stored course items (registration of one
        /// of the user's enrollments; other users of the device have their own rows for the same
        /// course) whose course folder lists the user.
        /// </summary>
        public async Task<List<CourseItem>> GetDownloadsFromStorage(string userId)
        {
            var items = await App.Database.GetCourseItems() ?? new List<CourseItem>();
            var enrollments = await App.Database.GetEnrollmentsForStudentAsync(userId);
            return items.Where(i => i.CourseId != null && ReadUserList(i.CourseId).ContainsKey(userId)
                && enrollments.Any(e => i.EngineRegistrationId != null && i.EngineRegistrationId.Contains(e.EnrollmentId))).ToList();
        }

        /// <summary>
        /// The stored course item of a course, or null.
        /// </summary>
        public async Task<CourseItem> GetCourseInfo(string courseId)
        {
            return await App.Database.GetCourseItemsByCourseId(courseId);
        }

        /// <summary>
        /// Records in Courses/{courseId}/user.json that the user has the course on this device, with
        /// the enrollment's expiration.
        /// </summary>
        public void AddEnrollmentToCourseUserList(string courseId, string userId, string expiration)
        {
            var users = ReadUserList(courseId);
            users[userId] = expiration;
            WriteUserList(courseId, users);
        }

        /// <summary>
        /// Takes the user off the course's list; true while other users still have the course on
        /// this device (its files are kept), false when nobody has it any more.
        /// </summary>
        public bool RemoveEnrollmentFromCourseUserList(string courseId, string userId)
        {
            var users = ReadUserList(courseId);
            users.Remove(userId);
            if (users.Count > 0)
            {
                WriteUserList(courseId, users);
                return true;
            }
            return false;
        }

        static Dictionary<string, string> ReadUserList(string courseId)
        {
            var path = Path.Combine(CoursesDirectory, courseId, UserListFileName);
            if (!File.Exists(path))
                return new Dictionary<string, string>();

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        static void WriteUserList(string courseId, Dictionary<string, string> users)
        {
            var directory = Path.Combine(CoursesDirectory, courseId);
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, UserListFileName), JsonConvert.SerializeObject(users, Formatting.Indented));
        }
    }
}
