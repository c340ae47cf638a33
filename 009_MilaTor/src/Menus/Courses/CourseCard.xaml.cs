using MilaTor.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using TrainingSystem.Domain.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus.Courses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseCard : ContentView
    {
        private AuthUser _user { get; set; }
        private IEnumerable<Course> _courses { get; set; }
        private Course _course { get; set; }

        public DownloadEventHandler downloadHandler;
        public EventHandler errorHandler;

        CourseCardViewModel _viewModel;
        public CourseData CourseData { get; set; }

        /// <summary>
        /// The card's height in the XAML; the courses page sizes every card to it.
        /// </summary>
        public static double DefaultHeight => 455.0;

        public DownloadState downloadState;

        /// <summary>
        /// Fills the card from one enrollment's course data, as CourseListing does for a row.
        /// </summary>
        public CourseCard(CourseData data, AuthUser user, IEnumerable<Course> courses)
        {
            BindingContext = _viewModel = new CourseCardViewModel(user);
            _viewModel.Data = data;

            _user = user;
            _courses = courses;
            _course = courses?.Where(c => c.Id == data.CourseId).FirstOrDefault();

            InitializeComponent();

            CourseData = data;

            TitleLabel.Text = data.Name;
            if (!string.IsNullOrEmpty(data.PreviewImageUrl))
            {
                CourseImage.Source = data.PreviewImageUrl;
            }

            StartDateLabel.Text = data.StartDate;
            CompDateLabel.Text = data.CompletionDate;
            ScoreLabel.Text = data.Score;
            ReqScoreLabel.Text = data.RequiredScore;
            ExpireLabel.Text = data.Expiration.ToString("MM/dd/yyyy");
            TimeLabel.Text = data.TimeInCourse.ToString();

            DownloadButton.IsEnabled = data.isOfflineReady;
            DownloadButton.Opacity = data.isOfflineReady ? 1 : 0.5;

            SetDownloadButtonState(DownloadState.IDLE);

            bool requiresWifi = _course != null && _course.RequiresWiFi;
            var isWifiConnected = CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi);

            // An inactive course, or a WiFi-only course on a compliance tablet without WiFi, can be
            // neither launched nor downloaded.
            if ((App.IsComplianceTablet && requiresWifi && !isWifiConnected) || !data.IsActive)
            {
                launchCourseButton.IsEnabled = false;
                launchCourseButton.Opacity = 0.5;

                DownloadButton.IsEnabled = false;
                DownloadButton.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Stores the state, then shows its icon: progress while awaiting or downloading, the
        /// complete icon when done, the plain download icon otherwise.
        /// </summary>
        public void SetDownloadButtonState(DownloadState state)
        {
            this.downloadState = state;

            switch (state)
            {
                case DownloadState.AWAITING:
                case DownloadState.DOWNLOADING:
                    this.DownloadButton.Source = "download_progress_icon";
                    break;
                case DownloadState.COMPLETE:
                    this.DownloadButton.Source = "download_complete_icon";
                    break;
                default:
                    this.DownloadButton.Source = "download_icon";
                    break;
            }
        }

        public CourseCard()
        {
            // Builds the XAML tree, so the named labels, images and buttons are null until this
            // has run.
            InitializeComponent();
        }

        /// <summary>
        /// Both the course image and the play overlay tap into this handler.
        /// </summary>
        public void CourseImageButton(Object sender, EventArgs args)
        {
        }

        public void CourseInfoButton(Object sender, EventArgs args)
        { }

        public void DownloadButtonClicked(Object sender, EventArgs args)
        {
        }

        /// <summary>
        /// The XAML wires this by name through Clicked, so renaming it breaks the XAML compile.
        /// Being async void, an exception from OpenAsync goes to the UI thread uncaught.
        /// </summary>
        async void LaunchCourseButton(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(new Uri("https://www.xamarin.com"));
        }

        public string Time { get; set; }
        public string Title { get; set; }
        public string CompletedDate { get; set; }
        public string CompletedScore { get; set; }
        public string Expires { get; set; }
        public string RequiredScore { get; set; }
        public string Start { get; set; }
        public string PlayButtonImage { get; set; }
        public string InfoButtonImage { get; set; }
        public string DownloadButtonImage { get; set; }
        public string LaunchCourseText { get; set; }
    }
}
