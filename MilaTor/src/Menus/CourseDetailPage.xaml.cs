/*
 * Shows the details of one course. The constructor fills the labels from the given CourseData,
 * makes the description web view open http links in the external browser, and binds a view model
 * built from the user. On appearing, the page fetches the course description through the view
 * model and renders it as HTML. When the app-wide course update flag is set, it also reloads
 * enrollments and refreshes the completion date, score and time. Tapping the course image opens
 * the launch URL in a course web view, but only on WiFi, or on cellular with internet access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using MilaTor.Menus.Courses;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using Plugin.Connectivity;
using TrainingSystem.Domain.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseDetailPage : ExtendedContentPage
    {
        IEnumerable<Enrollment> Enrollments { get; set; }
        AuthUser User { get; set; }
        CourseData Data { get; set; }

        CourseData courseData;
        CourseDetailPageViewModel _viewModel;
        IEnumerable<Course> _courses { get; set; }
        bool _isRunning;

        public CourseDetailPage(CourseData data, AuthUser user, IEnumerable<Course> courses)
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // The children declared in XAML are taken out so the back-title view can be added
            // first and sit above them; they are then re-added in their original order.
            var pageChildren = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();
            PageLayout.Children.Add(SimpleBackTitleView(Title));

            if (user != null)
                User = user;

            if (data != null)
                Data = data;

            if (courses != null)
                _courses = courses;

            for (int i = 0; i < pageChildren.Length; i++)
                PageLayout.Children.Add(pageChildren[i]);

            courseData = data;

            // Everything from here reads data directly, so this constructor needs a non-null
            // CourseData.
            CourseImage.Source = data.PreviewImageUrl;

            TitleLabel.Text = data.Name;
            StartDateLabel.Text = data.StartDate;
            CompDateLabel.Text = data.CompletionDate;
            ScoreLabel.Text = data.Score;
            ReqScoreLabel.Text = data.RequiredScore;
            // The "MMMM dd yyyy" format gives the full month name, a two-digit day and the year.
            ExpireLabel.Text = data.Expiration.ToString("MMMM dd yyyy");

            TimeLabel.Text = data.TimeInCourse.ToString();

            DescriptionWebView.Navigating += (s, e) =>
            {
                // This prefix matches both http and https, and those pages are handed to the
                // launcher. Any other navigation, such as loading the HTML string source, goes
                // ahead in the web view.
                if (e.Url.StartsWith("http"))
                {
                    try
                    {
                        Launcher.OpenAsync(new Uri(e.Url));
                    }
                    catch (Exception ex)
                    {
                        var error = ex.Message;
                    }

                    e.Cancel = true;
                }
            };

            BindingContext = _viewModel = new CourseDetailPageViewModel(User);

            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Only the XAML is built here; the data, user, course list and view model stay unset.
        /// </summary>
        public CourseDetailPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            if (_courses != null)
            {
                try
                {
                    var cts = new CancellationTokenSource();
                    // desiredCourse is null when no course has the matching id, and it is passed
                    // on unchanged.
                    var desiredCourse = _courses.Where(x => x.Id == courseData.CourseId).FirstOrDefault();
                    var isConnected = Connectivity.NetworkAccess;
                    var locallocation = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory,
                                                     "Courses/" + courseData.CourseId + "/course/index_lms_html5.html");

                    var getCourse = await _viewModel.GetCourse(cts.Token, desiredCourse);

                    var navString = string.Empty;
                    var htmlpageheading = "<html><head><style>body{font-size: 20px;}</style></head><body>";
                    var htmlpageend = "</body></html>";

                    // Only the first returned course is used, wrapped in a minimal page with a
                    // 20px body font. An empty result throws here, and the catch below logs it,
                    // leaving the description as it was.
                    navString = htmlpageheading + getCourse.FirstOrDefault().Description + htmlpageend;

                    HtmlWebViewSource webSource = new HtmlWebViewSource()
                    {
                        Html = navString
                    };
                    DescriptionWebView.Source = webSource;

                    WebViewBrowserLinkBehavior behavior = new WebViewBrowserLinkBehavior();
                    DescriptionWebView.Behaviors.Add(behavior);

                    // The rendered HTML replaces the plain description label.
                    DescriptionWebView.IsEnabled = DescriptionWebView.IsVisible = true;
                    DescriptionText.IsVisible = false;


                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Console.WriteLine("\tERROR: " + error);
                }
            }


            // The flag is only read here, so the refresh runs on every appearance while it stays
            // set.
            if (App.courseUpdateFlag == true)
            {
                var cts = new CancellationTokenSource();
                Enrollments = await _viewModel.GetEnrollmentsAsync(cts.Token);

                // A null result is treated as no enrollments, so the labels keep their constructor
                // values.
                foreach (var e in Enrollments ?? Enumerable.Empty<Enrollment>())
                {
                    if (e.Id == Data.EnrollmentId)
                    {
                        if (e.EnrollmentValues.Contains(e.EnrollmentValues.Where(x => x.Key == "CompletedUTC").FirstOrDefault()))
                        {
                            var completedDate = e.EnrollmentValues.Where(x => x.Key == "CompletedUTC").FirstOrDefault().Value.ToString();
                            // Only the text before the first space is kept, so a "date time" value
                            // shows just its date part. A value with no space makes IndexOf return
                            // -1, and Substring throws.
                            CompDateLabel.Text = completedDate.Substring(0, completedDate.IndexOf(" "));
                        }

                        ScoreLabel.Text = string.IsNullOrEmpty(e.Score) ? "--" : e.Score;
                        // TotalCourseTime is read as seconds: 3725 becomes 01:02:05.
                        TimeLabel.Text = TimeSpan.FromSeconds(Convert.ToDouble(e.TotalCourseTime)).ToString();
                    }

                }
            }
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
        }

        async void CourseImageButton(object Sender, EventArgs e)
        {
            // The flag blocks repeated taps while a push is still awaited.
            if (_isRunning)
                return;
            _isRunning = true;

            Console.WriteLine("*****************************Launch URL*****************************");
            Console.WriteLine(courseData.LaunchUrl.ToString());

            // WiFi is accepted by connection type alone, whereas cellular also needs
            // Xamarin.Essentials to report full internet access.
            if (CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi)
                || (CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular) && Connectivity.NetworkAccess == NetworkAccess.Internet))
            {
                await Navigation.PushAsync(new CourseWebView(courseData.LaunchUrl));
                _isRunning = false;
            }
            else
            {
                _isRunning = false;
                Console.WriteLine("\tERROR: NO INTERNET");
            }

            // The flag is cleared on every path, so a later tap can retry after the offline
            // branch.
            _isRunning = false;
        }
    }
}
