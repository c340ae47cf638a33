/*
 * Shows one enrollment's course on a card, decides whether it may be launched or downloaded, and
 * runs the offline download sequence. The constructor builds the view model, picks the matching
 * Course from the supplied list, fills the labels and sets the starting button states. The three
 * navigation tap handlers share the _isRunning flag, so a second tap is ignored while a page push
 * is still being awaited. DownloadButtonClicked applies the WiFi and internet rules, then calls
 * DownloadCourse. DownloadCourse moves the button icon through AWAITING, DOWNLOADING and then
 * COMPLETE or FAILED, and raises downloadHandler after AWAITING and again at the outcome.
 */
using MilaTor.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
        /// <summary>
        /// Holds the entry from _courses whose Id equals the card's CourseId. It is null when the
        /// list is null or has no match, and the WiFi checks treat null as not requiring WiFi.
        /// </summary>
        private Course _course { get; set; }

        /// <summary>
        /// DownloadCourse raises this with null arguments. DownloadButtonClicked raises it with
        /// DownloadCourseEventArgs when the WiFi rule blocks a download.
        /// </summary>
        public DownloadEventHandler downloadHandler;
        /// <summary>
        /// Raised with null arguments when CourseImageButton finds no usable connection to launch
        /// over.
        /// </summary>
        public EventHandler errorHandler;

        CourseCardViewModel _viewModel;
        EngineApiService _engineApiService = new EngineApiService();
        /// <summary>
        /// Set before each awaited page push and cleared after it, so taps made during the push
        /// return at once.
        /// </summary>
        bool _isRunning = false;
        public CourseData CourseData { get; set; }

        /// <summary>
        /// The card's height in the XAML; the courses page sizes every card to it.
        /// </summary>
        public static double DefaultHeight => 455.0;

        /// <summary>
        /// Mirrors the last state passed to SetDownloadButtonState, which writes it before changing
        /// the icon.
        /// </summary>
        public DownloadState downloadState;

        /// <summary>
        /// Fills the card from one enrollment's course data, as CourseListing does for a row.
        /// </summary>
        public CourseCard(CourseData data, AuthUser user, IEnumerable<Course> courses)
        {
            // The view model is assigned before InitializeComponent, so XAML bindings resolve
            // against it from the start.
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

            // Offline readiness sets the first enabled state. The inactive or WiFi check further
            // down can only disable the button again, never enable it.
            DownloadButton.IsEnabled = data.isOfflineReady;
            DownloadButton.Opacity = data.isOfflineReady ? 1 : 0.5;

            // IDLE falls to the default branch, so a new card always starts with the plain
            // download icon.
            SetDownloadButtonState(DownloadState.IDLE);

            // A course missing from the list counts as not requiring WiFi, so it is only blocked
            // here when it is inactive.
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

        /// <summary>
        /// Only builds the XAML. CourseData, the view model, the user and the course lists stay
        /// unset.
        /// </summary>
        public CourseCard()
        {
            InitializeComponent();
        }

        public async void CourseImageButton(Object sender, EventArgs args)
        {
            if (_isRunning)
                return;

            _isRunning = true;

            var connectionTypes = CrossConnectivity.Current.ConnectionTypes;
            var connection = Connectivity.NetworkAccess;

            // WiFi alone is enough, with no check of NetworkAccess. Cellular also needs Internet
            // access, so cellular with only local access goes to the error branch.
            if (connectionTypes.Contains(ConnectionType.WiFi) ||
                (connectionTypes.Contains(ConnectionType.Cellular) && connection == NetworkAccess.Internet))
            {
                await Navigation.PushAsync(new CourseWebView(CourseData.LaunchUrl));
            }
            else
            {
                Console.WriteLine("NO INTERNET");
                errorHandler?.Invoke(this, null);
            }

            _isRunning = false;
        }

        public async void CourseInfoButton(Object sender, EventArgs args)
        {
            if (_isRunning)
                return;

            _isRunning = true;

            // Passes the matched course, which may be null, together with the full list on to the
            // description page.
            await Navigation.PushAsync(new CourseDescriptionPage(CourseData, _course, _user, _courses));

            _isRunning = false;
        }

        async Task<bool> DownloadCourse()
        {
            // With no internet the method returns before any state change, so the icon and
            // downloadState keep their previous values.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return false;

            var courseId = _viewModel.Data.CourseId;
            try
            {
                SetDownloadButtonState(DownloadState.AWAITING);
                downloadHandler?.Invoke(this, null);

                // The stored item is read before the download because its EngineRegistrationId is
                // needed to register the course afterwards.
                var item = await App.Database.GetCourseItemsByEnrollmentID(_viewModel.Data.EnrollmentId);

                SetDownloadButtonState(DownloadState.DOWNLOADING);

                // A failed zip download stops the sequence before the enrollment is added or the
                // course registered.
                if (!await _engineApiService.DownloadEngineContentFilesZip(courseId))
                {
                    SetDownloadButtonState(DownloadState.FAILED);
                    downloadHandler?.Invoke(this, null);
                    return false;
                }

                _engineApiService.AddEnrollmentToCourseUserList(courseId, _user.Id, _viewModel.Data.Expiration.ToString());

                var registrationId = item.EngineRegistrationId;
                await _engineApiService.RegisterCourse(courseId, registrationId, _user.ClaimValue(CustomClaimTypeEnum.CompanyNumber), _user.FirstName, _user.LastName);

                var playerConfiguration = await _engineApiService.GetPlayerConfigurationAsync(registrationId, courseId);
                // A null or empty player configuration counts as a failed download, even though
                // registration has already run.
                if (string.IsNullOrEmpty(playerConfiguration))
                {
                    SetDownloadButtonState(DownloadState.FAILED);
                    downloadHandler?.Invoke(this, null);
                    return false;
                }

                item.PlayerConfiguration = playerConfiguration.Replace("\\u0026", "&");
                // The save is skipped when CourseId is null. A save that returns zero is only
                // logged and does not fail the download.
                if (item.CourseId != null && await App.Database.SaveCourseItemAsync(item) == 0)
                    Console.WriteLine("\tERROR: There was an issue updating the course item record.");

                // The download only reaches COMPLETE once the configuration file is also written
                // on the device.
                if (!OfflineFileService.UpdatePlayerConfigurationFileOnDevice(item))
                {
                    SetDownloadButtonState(DownloadState.FAILED);
                    downloadHandler?.Invoke(this, null);
                    return false;
                }

                SetDownloadButtonState(DownloadState.COMPLETE);
                downloadHandler?.Invoke(this, null);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("\tERROR: " + ex.Message);
                // Any exception from the steps above ends as FAILED, with the listener notified
                // and false returned.
                SetDownloadButtonState(DownloadState.FAILED);
                downloadHandler?.Invoke(this, null);
                return false;
            }
        }

        public async void DownloadButtonClicked(Object sender, EventArgs args)
        {
            try
            {
                var connectionTypes = CrossConnectivity.Current.ConnectionTypes;
                bool requiresWifi = _course != null && _course.RequiresWiFi;

                // Example: on a compliance tablet, a WiFi-only course on cellular with internet is
                // refused. The handler then gets DownloadCourseEventArgs(true, true, true). Off
                // compliance tablets this branch is never taken.
                if (requiresWifi && App.IsComplianceTablet && !(connectionTypes.Contains(ConnectionType.WiFi) && Connectivity.NetworkAccess == NetworkAccess.Internet))
                {
                    Console.WriteLine("ERROR: NO INTERNET");
                    SetDownloadButtonState(DownloadState.FAILED);
                    downloadHandler?.Invoke(this, new DownloadCourseEventArgs(true, requiresWifi, App.IsComplianceTablet));
                }
                else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The boolean result is not used. DownloadCourse reports its outcome through
                    // the icon state and downloadHandler instead.
                    await DownloadCourse();
                }
                else
                {
                    Console.WriteLine("ERROR: NO INTERNET");
                    // Unlike the WiFi branch above, this branch sets FAILED without raising
                    // downloadHandler.
                    SetDownloadButtonState(DownloadState.FAILED);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The XAML wires this by name through Clicked: the course's details page.
        /// </summary>
        async void LaunchCourseButton(object sender, EventArgs e)
        {
            if (_isRunning)
                return;

            _isRunning = true;

            // Shares the _isRunning guard with the image and info taps, so only one of the three
            // pages can be pushed at a time.
            await Navigation.PushAsync(new CourseDetailPage(CourseData, _user, _courses));

            _isRunning = false;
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
