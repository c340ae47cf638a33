/*
 * Shows a course's name and HTML description and lets the user open its detail page. The
 * four-argument constructor keeps its non-null arguments, binds a view model built from the user,
 * and puts a back-title header above the XAML children. On appearing, the launch button is dimmed
 * and disabled if the course is inactive or lacks required Wi-Fi. When a course list was given,
 * the description is fetched through the view model and shown in the web view.
 */
using System;
using MilaTor.Scripts;
using TrainingSystem.Domain.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using System.Linq;
using MilaTor.ViewModels;
using System.Collections.Generic;
using System.Threading;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseDescriptionPage : ExtendedContentPage
    {
        AuthUser _user { get; set; }
        CourseData courseData;
        CourseViewModel _viewModel { get; set; }
        /// <summary>
        /// Only used for its RequiresWiFi flag when the page appears.
        /// </summary>
        Course _course;
        bool _isRunning = false;
        /// <summary>
        /// Used both to find the course whose description is fetched and to pass on to the detail
        /// page.
        /// </summary>
        IEnumerable<Course> _courses { get; set; }

        public CourseDescriptionPage(CourseData data, Course course, AuthUser user, IEnumerable<Course> courses)
        {
            InitializeComponent();
            if (user != null)
            {
                _user = user;
            }
            if(courses != null)
            {
                _courses = courses;
            }
            
            if (data != null)
            {
                courseData = data;
            }
            if(course != null)
            {
                _course = course;
            }

            BindingContext = _viewModel = new CourseViewModel(_user);
            InitalizeView(data);
        }


        /// <summary>
        /// Builds the same header layout as InitalizeView but sets no title text, view model or
        /// course data.
        /// </summary>
        public CourseDescriptionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            
            var oldChildren = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();
            PageLayout.Children.Add(SimpleBackTitleView(Title));

            for (var i = 0; i < oldChildren.Length; i++)
            {
                PageLayout.Children.Add(oldChildren[i]);
            }
            SizeChanged += OnSizeChanged;
        }


        protected async override void OnAppearing()
        {
            base.OnAppearing();
            var wifiTablet = _course.RequiresWiFi;
            var wifi = CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi);
            var complianceTablet = App.IsComplianceTablet;
            // Wi-Fi matters only when the course needs it and the app runs on a compliance tablet;
            // for example, a Wi-Fi course on another tablet gives requireWifi false, so
            // wifiSatisfied is true.
            var requireWifi = wifiTablet && complianceTablet;
            var wifiSatisfied = !requireWifi || wifi;


            if (!courseData.IsActive || !wifiSatisfied)
            {
                btnLaunchCourse.IsEnabled = false;
                btnLaunchCourse.Opacity = .5;
            }

            if (_courses != null)
            {
                var cancellationTokenSource = new CancellationTokenSource();
                // Yields null if no course in the list has an Id equal to courseData.CourseId.
                var courseToFetch = _courses.Where(x => x.Id == courseData.CourseId).FirstOrDefault(); 
                var courseDetails = await _viewModel.GetCourse(cancellationTokenSource.Token, courseToFetch);

                try
                {
                    var courseDetailHTML = String.Empty;
                    var leadingCSS = "<html><head><style>body{font-size: 20px;}</style></head><body>";
                    var closingCSS = "</body></html>";

                    // Wraps the first returned course's description in a minimal page with a 20px
                    // body font; any exception while building it is caught and ignored, leaving
                    // the web view's source unchanged.
                    courseDetailHTML = (leadingCSS + courseDetails.FirstOrDefault().Description + closingCSS);

                    var source = new HtmlWebViewSource();
                    source.Html = courseDetailHTML;

                    DescriptionWebView.Source = source;


                    WebViewBrowserLinkBehavior webViewBrowserLink = new WebViewBrowserLinkBehavior();
                    DescriptionWebView.Behaviors.Add(webViewBrowserLink);
                }
                catch (Exception)
                {
                }
            }
        }

        void InitalizeView(CourseData data )
        {

            NavigationPage.SetHasNavigationBar(this, false);
            // Snapshot the XAML children, clear, add the header, then re-add them in order so the
            // header comes first.
            var oldChildren = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();
            PageLayout.Children.Add(SimpleBackTitleView(Title));

            for (var i = 0; i < oldChildren.Length; i++)
            {
                PageLayout.Children.Add(oldChildren[i]);
            }
            this.courseData = data;
            TitleLabel.Text = data.Name;

            SizeChanged += OnSizeChanged;


        }

        #region Layout

        void OnSizeChanged(object sender, EventArgs e)
        {
        }

        #endregion


        async void LaunchCourseClicked(object sender, EventArgs e)
        {
            // Taps are ignored while a push is awaited; the flag is cleared once the push
            // completes.
            if (_isRunning)
            {
                return;
            }
            _isRunning = true;
            await Navigation.PushAsync(new CourseDetailPage(courseData, _user, _courses));

            _isRunning = false;
        }
    }

}
