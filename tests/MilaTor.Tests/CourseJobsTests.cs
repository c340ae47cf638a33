using System.IO;
using System.Threading;
using Device;
using TrainingSystem.Domain.Models;
using Xamarin.Essentials;
using Xunit;
using static MilaTor.Tests.Person;

namespace MilaTor.Tests
{
    /// <summary>J17-J20 (My Courses, details, launching online) and J21-J25 (offline courses), on the device.</summary>
    [Collection("server")]
    public class CourseJobsTests
    {
        public CourseJobsTests(ServerFixture fixture) { }

        static string Data(string path) => Path.Combine(FileSystem.AppDataDirectory, path);

        static void SignOut()
        {
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            while (!Screen.Render().Contains("[ menu_icon ]"))
                Screen.Back();
            Person.SignOut();
            Assert.Contains("[ SIGN IN ]", Screen.Render());
        }

        // Alice downloads Workplace Safety Fundamentals (the first download button) and opens Manage Downloads.
        static string DownloadAndManage()
        {
            SignIn("alice", "Northwind1!");
            Screen.Tap("download_icon");
            Assert.Contains("Download Complete!", Screen.Render());
            Screen.Tap("Dismiss");
            Screen.Tap("menu_icon");
            Screen.Tap("Manage Downloads");
            return Screen.Render();
        }

        static string Launch()
        {
            DownloadAndManage();
            Screen.Tap("Workplace Safety Fundamentals");
            Screen.Tap("LAUNCH COURSE");
            return Screen.Render();
        }

        static void FinishInPlayer(string runtimeXml)
        {
            Screen.SetLocalStorage("configurationJs", "var configuration = {\"registrationId\":\"R-E1001\"};");
            Screen.SetLocalStorage("runtimeXml", runtimeXml);
            Screen.Navigate("file://" + Data("Player/offline-results.html"));
        }

        static Models.CourseItem Item() => App.Database.GetCourseItemsByEnrollmentID("E1001").Result;

        [Fact]
        public void J17_my_courses_come_from_the_server_and_are_shown_from_SQLite_on_the_next_visit()
        {
            string screen = SignIn("alice", "Northwind1!");
            Assert.Contains("Workplace Safety Fundamentals\nStart Date\nCompletion Date\nExpires\n2026-09-02\n--\n09/01/2027\nMy Score\nRequired Score\nTime in Course\n--\n80\n00:30:30", screen.Replace("\r", ""));
            Assert.Contains("Hazard Communication", screen);
            Assert.DoesNotContain("Fire Extinguisher Use", screen);

            Connectivity.NetworkAccess = NetworkAccess.None;
            Screen.Tap("menu_icon");
            Screen.Tap("Profile");
            Screen.Tap("menu_icon");
            Screen.Tap("My Courses");
            Assert.Contains("Workplace Safety Fundamentals", Screen.Render());

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Screen.Refresh();
            Assert.Contains("Hazard Communication", Screen.Render());
            SignOut();
        }

        [Fact]
        public async System.Threading.Tasks.Task J17_a_course_without_a_preview_image_is_cached_with_the_others()
        {
            SignIn("kim", "Northwind71!");
            Assert.NotNull(await App.Database.GetCourseDataByEnrollmentId("E1072"));
            SignOut();
        }

        [Fact]
        public void J17_enrollments_the_app_cannot_read_show_the_error_card_on_every_visit()
        {
            Assert.Contains("There was an error processing your request.", SignIn("max", "Northwind73!"));
            Screen.Tap("Dismiss");
            Menu("Profile");
            Menu("My Courses");
            Assert.Contains("There was an error processing your request.", Screen.Render());
            Screen.Tap("Dismiss");
            SignOut();
        }

        [Fact]
        public void J17_a_user_without_enrollments_gets_the_no_enrollments_card()
        {
            Assert.Contains("No enrollments were found for this user.", SignIn("carol", "Northwind2!"));
            SignOut();
        }

        static readonly AuthUser Alice = new AuthUser { Id = "SiteId:1|StudentId:1001" };

        [Fact]
        public void J17_a_course_without_values_gives_an_empty_list_not_an_error()
        {
            SignIn("alice", "Northwind1!");
            var viewModel = new ViewModels.CourseViewModel(Alice);
            Assert.Empty(viewModel.GetAllCourseValues(CancellationToken.None, "C105").Result);
            SignOut();
        }

        [Fact]
        public void J18_the_card_view_model_still_loads_courses_after_a_course_file_fetch()
        {
            SignIn("alice", "Northwind1!");
            var viewModel = new ViewModels.CourseCardViewModel(Alice);
            viewModel.GetCourseFile(CancellationToken.None, new FileRetrievalContext { LocationUri = "http://127.0.0.1:5210/files/C109.png", MimeType = "image/png" }).Wait();
            viewModel.GetAllCourses(CancellationToken.None).Wait();
            Assert.Contains(viewModel.Courses, c => c.Id == "C101");
            SignOut();
        }

        [Fact]
        public void J18_filters_redraw_the_right_courses_and_the_header_button_switches_to_the_list()
        {
            SignIn("alice", "Northwind1!");
            Screen.Pick("Course Filter", "All Courses");
            string all = Screen.Render();
            Assert.Contains("Fire Extinguisher Use", all);
            Assert.Contains("Hazard Communication", all);

            Screen.Pick("Course Filter", "From Past 18 Months");
            string recent = Screen.Render();
            Assert.DoesNotContain("Fire Extinguisher Use", recent);
            Assert.Contains("Workplace Safety Fundamentals", recent);

            Screen.Tap("listView_icon");
            string list = Screen.Render();
            Assert.Contains("[ gridView_icon ]", list);
            Assert.Contains("Start: ", list);
            Assert.DoesNotContain("[ play_icon ]", list);
            SignOut();
        }

        [Fact]
        public void J18_back_from_a_course_the_courses_of_the_filter_are_drawn_once()
        {
            SignIn("alice", "Northwind1!");
            Screen.Pick("Course Filter", "All Courses");
            Screen.Tap("LAUNCH COURSE");
            Screen.Back();
            string screen = Screen.Render();
            Assert.Equal(2, screen.Split("Hazard Communication").Length);
            Assert.DoesNotContain("Fire Extinguisher Use", screen);
            SignOut();
        }

        [Fact]
        public void J19_launch_opens_the_details_with_the_server_description_and_info_the_description_page()
        {
            SignIn("alice", "Northwind1!");
            Screen.Tap("LAUNCH COURSE");
            string details = Screen.Render();
            Assert.Contains("== View Course ==", details);
            Assert.Contains("September 01 2027", details);
            Screen.Back();

            Screen.Tap("info_icon");
            string description = Screen.Render();
            Assert.Contains("== Course Description ==", description);
            Assert.Contains("web: Basic safety rules for every site: hazards, protective equipment and reporting.", description);
            Screen.Back();
            SignOut();
        }

        [Fact]
        public void J19_details_of_a_completed_course_show_again_after_its_launch()
        {
            SignIn("nora", "Northwind51!");
            Screen.Tap("LAUNCH COURSE");
            Screen.Tap("play_icon");
            Screen.Back();
            string details = Screen.Render();
            Assert.Contains("== View Course ==", details);
            Assert.DoesNotContain("* crash", details);
            Screen.Back();
            Screen.Refresh(); // clears the update flag the launch set, so My Courses draws from SQLite again
            SignOut();
        }

        [Fact]
        public void J20_the_course_image_opens_the_launch_url_and_a_pdf_link_the_pdf_view()
        {
            SignIn("alice", "Northwind1!");
            Screen.Tap("play_icon");
            Assert.Contains("http://127.0.0.1:5210/scorm/player?courseId=C101&registration=R-E1001", Screen.Render());

            Screen.Navigate("http://127.0.0.1:5210/files/safety-sheet.pdf");
            Assert.Contains("pdfjs/web/viewer.html?file=http%3A%2F%2F127.0.0.1%3A5210%2Ffiles%2Fsafety-sheet.pdf", Screen.Render());
            Screen.Back();
            Screen.Back();
            SignOut();
        }

        [Fact]
        public void J20_launching_online_without_a_connection_shows_the_error_card()
        {
            SignIn("alice", "Northwind1!");
            Connectivity.NetworkAccess = NetworkAccess.None;
            Screen.Tap("play_icon");
            string screen = Screen.Render();
            Assert.Contains("== My Courses ==", screen);
            Assert.Contains("Something went wrong", screen);
            Screen.Tap("Dismiss");
            SignOut();
        }

        [Fact]
        public void J21_a_download_unpacks_the_package_registers_and_writes_the_player_configuration()
        {
            DownloadAndManage();
            Assert.Contains("<h1>Workplace Safety Fundamentals</h1>", File.ReadAllText(Data("Courses/C101/course/index_lms_html5.html")));
            Assert.True(File.Exists(Data("Player/modern.html")));
            Assert.Contains("\"registrationId\":\"R-E1001\"", File.ReadAllText(Data("Player/configuration.js")));
            SignOut();
        }

        [Fact]
        public void J21_the_list_view_download_button_downloads_the_course()
        {
            if (Directory.Exists(Data("Courses/C101")))
                Directory.Delete(Data("Courses/C101"), true);
            SignIn("alice", "Northwind1!");
            Screen.Tap("listView_icon");
            Screen.Tap("download_icon");
            Assert.Contains("Download Complete!", Screen.Render());
            Assert.True(File.Exists(Data("Courses/C101/course/index_lms_html5.html")));
            Screen.Tap("Dismiss");
            Menu("Manage Downloads");
            Assert.Contains("Workplace Safety Fundamentals", Screen.Render());
            SignOut();
        }

        [Fact]
        public void J21_a_launch_url_naming_the_registration_first_downloads()
        {
            SignIn("kim", "Northwind71!");
            Screen.Tap("download_icon");
            Assert.Contains("Download Complete!", Screen.Render());
            Screen.Tap("Dismiss");
            SignOut();
        }

        [Fact]
        public void J21_a_course_the_engine_has_no_package_for_shows_download_failed()
        {
            SignIn("dan", "Northwind3!");
            Screen.Tap("download_icon");
            Assert.Contains("Download Failed", Screen.Render());
            Assert.False(Directory.Exists(Data("Courses/C104")));
            Screen.Tap("Dismiss");
            SignOut();
        }

        [Fact]
        public void J22_manage_downloads_lists_the_downloaded_course()
        {
            string screen = DownloadAndManage();
            Assert.Contains("== Manage Downloads ==", screen);
            Assert.Contains("Workplace Safety Fundamentals", screen);
            SignOut();
        }

        [Fact]
        public void J23_launch_offline_opens_the_local_player_in_WebViewActivity()
        {
            string screen = Launch();
            Assert.Contains("* activity: WebViewActivity", screen);
            Assert.Contains("web: file://" + Data("Player/modern.html") + "?configuration=&playerConfUrl=configuration.js", screen);
            Screen.Back();
            SignOut();
        }

        [Fact]
        public void J24_finishing_online_saves_the_results_and_posts_them_to_the_engine()
        {
            Launch();
            FinishInPlayer("<runtime><score>85</score></runtime>");
            Assert.Contains("* finish: WebViewActivity", Screen.Render());
            Assert.True(Item().SentToServer);
            // The engine hands the posted results back in the registration's player configuration.
            Assert.Contains("<runtime><score>85</score></runtime>", File.ReadAllText(Data("Player/configuration.js")));
            SignOut();
        }

        [Fact]
        public void J24_results_the_engine_refuses_online_are_kept_as_not_sent_after_an_earlier_sync()
        {
            Launch();
            FinishInPlayer("<runtime><score>85</score></runtime>");
            Assert.True(Item().SentToServer);

            Screen.Tap("LAUNCH COURSE");
            FinishInPlayer("");
            Assert.False(Item().SentToServer);
            SignOut();
        }

        [Fact]
        public void J24_results_finished_offline_are_kept_and_posted_when_my_courses_appears_online()
        {
            Launch();
            Screen.Network(false);
            FinishInPlayer("<runtime><score>64</score></runtime>");
            Assert.False(Item().SentToServer);
            Assert.Equal("<runtime><score>64</score></runtime>", Item().RuntimeXml);

            Screen.Network(true);
            Screen.Back();
            Screen.Tap("menu_icon");
            Screen.Tap("My Courses");
            Assert.True(Item().SentToServer);
            SignOut();
        }

        [Fact]
        public void J25_removing_a_download_deletes_its_files()
        {
            DownloadAndManage();
            Screen.Tap("kebob_icon");
            Screen.Tap("Remove Download(s)");
            Screen.Tap("Workplace Safety Fundamentals");
            Screen.Tap("Remove");
            Assert.DoesNotContain("Workplace Safety Fundamentals", Screen.Render());
            Assert.False(Directory.Exists(Data("Courses/C101")));
            SignOut();
        }
    }
}
