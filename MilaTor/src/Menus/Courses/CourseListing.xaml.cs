using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MilaTor.Scripts;
using MilaTor.Models;
using MilaTor.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using TrainingSystem.Domain.Models;

namespace MilaTor.Menus.Courses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseListing : ContentView
    {
        bool _isRunning = false; // keeps track if the async course button action is running or not

        private CancellationTokenSource _cts;

        public string ErrorMessage { get; set; }

        private AuthUser _user { get; set; }
        private IEnumerable<Course> _courses { get; set; }
        private Course _course { get; set; }

        public DownloadEventHandler downloadHandler;
        public EventHandler errorHandler;

        CourseCardViewModel _viewModel;
        public CourseData CourseData { get; set; }
        EngineApiService _engineApiService;

        /// <summary>
        /// Fixed card height exposed for callers that size lists of cards.
        /// </summary>
        public static double DefaultHeight => 455.0;

        public bool WifiToggle { get; set; } = false;

        public CourseListing(CourseData data, bool isPortrait, AuthUser user, IEnumerable<Course> courses)
        {
            BindingContext = _viewModel = new CourseCardViewModel(user);

            _viewModel.Data = data;

            if (courses != null)
            {
                _courses = courses;
                
                _course = courses.Where(c => c.Id == data.CourseId).FirstOrDefault();
            }
            else
            {
                // The token source is disposed when GetAllCourses has finished, and _course is set
                // on the main thread, where the buttons read it, only when the lookup succeeded.
                var cts = _cts = new CancellationTokenSource();
                var _ = Task.Run(async () => await _viewModel.GetAllCourses(cts.Token)).ContinueWith((t) =>
                {
                    cts.Dispose();
                    if (t.Status == TaskStatus.RanToCompletion)
                        Device.BeginInvokeOnMainThread(() => _course = _viewModel.Courses?.Where(c => c.Id == data.CourseId).FirstOrDefault());
                });
            }

            if (user != null)
            {
                _user = user;
            }

            InitializeComponent();

            _engineApiService = new EngineApiService();
            
            NavigationPage.SetHasNavigationBar(this, false);

            CourseData = data;

            TitleLabel.Text = data.Name;

            #region "Fill the Labels on the Course Card"

            StartDateLabel_pt.Text = data.StartDate;
            CompDateLabel_pt.Text = data.CompletionDate;
            ScoreLabel_pt.Text = data.Score;
            ReqScoreLabel_pt.Text = data.RequiredScore;
            ExpireLabel_pt.Text = data.Expiration.ToString("MM/dd/yyyy");
            TimeLabel_pt.Text = data.TimeInCourse.ToString();

            StartDateLabel_ls.Text = data.StartDate;
            CompDateLabel_ls.Text = data.CompletionDate;
            ScoreLabel_ls.Text = data.Score;
            ReqScoreLabel_ls.Text = data.RequiredScore;
            ExpireLabel_ls.Text = data.Expiration.ToString("MM/dd/yyyy");
            TimeLabel_ls.Text = data.TimeInCourse.ToString();
            #endregion "Fill the Labels on the Course Card"

            #region "Make the Download Button Enabled or Not and Set it's Graphic, Then Adjust the Layout"
            DownloadButton_pt.IsEnabled = data.isOfflineReady;
            DownloadButton_pt.Opacity = data.isOfflineReady ? 1 : 0.5;

            DownloadButton_ls.IsEnabled = data.isOfflineReady;
            DownloadButton_ls.Opacity = data.isOfflineReady ? 1 : 0.5;

            SetDownloadButtonState(DownloadState.IDLE);

            AdjustLayout(isPortrait);

            #endregion "Make the Download Button Enabled or Not and Set it's Graphic, Then Adjust the Layout"

            #region "Set the Visibility of the Launch Course Button"

            // _course is null when courses is null (the background lookup fills it later) or holds
            // no such course; such a course is taken as not requiring Wi-Fi.
            bool RequiresWifi = _course != null && _course.RequiresWiFi;

            var isWifiConnected = CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi);

            // An inactive course disables both launch and download on any device; the Wi-Fi rule
            // only applies on compliance tablets for courses that require Wi-Fi, and it is checked
            // once, when the card is built.
            if ((App.IsComplianceTablet && RequiresWifi && !isWifiConnected) || !data.IsActive)
            {
                launchCourseButton_pt.IsEnabled = false;
                launchCourseButton_pt.Opacity = 0.5;

                launchCourseButton_ls.IsEnabled = false;
                launchCourseButton_ls.Opacity = 0.5;

                // This overrides the isOfflineReady setting above, so a disabled course never
                // offers download even if its content is offline ready.
                DownloadButton_pt.IsEnabled = false;
                DownloadButton_pt.Opacity = 0.5;

                DownloadButton_ls.IsEnabled = false;
                DownloadButton_ls.Opacity = 0.5;
            }

            #endregion
        }

        /// <summary>
        /// This constructor sets no data, user or view model, so the button handlers on this card
        /// would fail on CourseData or _course.
        /// </summary>
        public CourseListing()
        {
            // This part of listing is only called when there are no records to return from the search bar
            InitializeComponent();

            MainLayout.BackgroundColor = Color.FromHex("#4A4A4A");
            MainLayout.Opacity = 0.5;
        }

        async void CourseImageButton(Object Sender, EventArgs e)
        {
            // _isRunning is shared by the image, launch and info buttons, so while one navigation
            // is pending, taps on any of them are ignored. It is reset after the await, so a push
            // that throws leaves every button blocked.
            if (_isRunning)
                return;

            _isRunning = true;


            // Check the whether the user has internet or not
            var connectionTypes = CrossConnectivity.Current.ConnectionTypes;
            var connection = Connectivity.NetworkAccess;

            // If there is wifi or cellular, good
            if (connectionTypes.Contains(ConnectionType.WiFi) ||
                (connectionTypes.Contains(ConnectionType.Cellular) && connection == NetworkAccess.Internet))
            {
                await Navigation.PushAsync(new CourseWebView(CourseData.LaunchUrl));

                _isRunning = false;
            }
            // Else, give an error back
            else
            {
                _isRunning = false;

                Console.WriteLine("NO INTERNET");
                // The sender is this card and the args are null; listeners can only learn which
                // card failed.
                errorHandler?.Invoke(this, null);
            }

            _isRunning = false;
        }

        async void LaunchCourseButton(object sender, EventArgs e)
        {
            if (_isRunning)
                return;

            _isRunning = true;

            await Navigation.PushAsync(new CourseDetailPage(CourseData, _user, _courses));

            _isRunning = false;
        }

        async void CourseInfoButton(object sender, EventArgs e)
        {
            if (_isRunning)
                return;

            _isRunning = true;

            // This passes _course, which can still be null if the background course lookup has not
            // finished.
            await Navigation.PushAsync(new CourseDescriptionPage(CourseData, _course, _user, _courses));

            _isRunning = false;
        }

        // Where we download the course
        async Task<bool> DownloadCourse()
        {
            var connectionTypes = CrossConnectivity.Current.ConnectionTypes;
            var connection = Connectivity.NetworkAccess;

            bool isDownloadComplete = false;

            // Send off a connection event first
            if (connection == NetworkAccess.Internet)
            {
                // Fire this off so the loading circle comes up
                downloadHandler?.Invoke(this, null);

                var courseId = _viewModel.Data.CourseId;

                try
                {
                    // Each state change is followed by a null-args event so the listener can
                    // re-read downloadState and refresh the views; the order AWAITING,
                    // DOWNLOADING, then COMPLETE or FAILED is what listeners see.
                    SetDownloadButtonState(DownloadState.AWAITING);

                    // Fire this off so the text changes from Download Course to Resume Course
                    downloadHandler?.Invoke(this, null);

                    // Retrieve the local DB item
                    var item = new CourseItem();

                    // This replaces the empty CourseItem created above, so a missing record gives
                    // a null item, and item.EngineRegistrationId below then throws into the catch.
                    item = await App.Database.GetCourseItemsByEnrollmentID(_viewModel.Data.EnrollmentId);

                    SetDownloadButtonState(DownloadState.DOWNLOADING);

                    // Fire this off so there is a pending status returned, if only for a very short time
                    downloadHandler?.Invoke(this, null);

                    // Download the engine content                    
                    var isEngineContentReady = await _engineApiService.DownloadEngineContentFilesZip(courseId);

                    if (!isEngineContentReady)
                    {
                        // We couldn't download the Engine's course content
                        SetDownloadButtonState(DownloadState.FAILED);

                        downloadHandler?.Invoke(this, null);

                        return false;
                    }
                    else
                    {
                        // Record that there was an enrollment on JSON: customer/course/user.json
                        _engineApiService.AddEnrollmentToCourseUserList(courseId, _user.Id, _viewModel.Data.Expiration.ToString());



                        // Make a call to register this user for the course
                        var registrationId = item.EngineRegistrationId;
                        string playerConfiguration = string.Empty;


                        await _engineApiService.RegisterCourse(courseId, 
                                                              registrationId, 
                                                              _user.ClaimValue(CustomClaimTypeEnum.CompanyNumber), 
                                                              _user.FirstName, 
                                                              _user.LastName);

                        // An empty or null configuration skips the save and ends in the FAILED state.
                        playerConfiguration = await _engineApiService.GetPlayerConfigurationAsync(registrationId, courseId);
                        if (!string.IsNullOrEmpty(playerConfiguration))
                        {
                            if (playerConfiguration.Contains("\\u0026"))
                                playerConfiguration = playerConfiguration.Replace("\\u0026", "&"); // swap back the ampersands or the Injector js will break

                            item.PlayerConfiguration = playerConfiguration;

                            // Update the local DB stuff
                            int rowsAffected = 0; // If successful, this method returns a number indicating the number of rows affected; if this value is 0, then you most likely didn't provide an accurate primary key for the item you were updating.

                            // Without a CourseId the save is skipped, rowsAffected stays 0, and
                            // only the log line below reports it; the download still counts as
                            // complete.
                            if (item != null && item.CourseId != null)
                            {
                                rowsAffected = await App.Database.SaveCourseItemAsync(item);
                            }

                            // Update the local files and folder
                            var isConfigFileUpdated = OfflineFileService.UpdatePlayerConfigurationFileOnDevice(item);
                            // The database may already hold the new configuration when this fails,
                            // so the stored record and the file on the device can differ.
                            if (isConfigFileUpdated == false)
                            {
                                // ERROR - The player configuration file cannot be updated.
                                SetDownloadButtonState(DownloadState.FAILED);
                                downloadHandler?.Invoke(this, null);

                                return false;
                            }

                            if (rowsAffected == 0)
                            {
                                Console.WriteLine("\tERROR: There was an issue updating the course item record.");
                            }

                            // Set this so the views and the button elements can be properly adjusted when the Event Handler is hit
                            isDownloadComplete = true;
                            SetDownloadButtonState(DownloadState.COMPLETE);

                            downloadHandler?.Invoke(this, null);
                        }
                        else
                        {
                            SetDownloadButtonState(DownloadState.FAILED);
                            downloadHandler?.Invoke(this, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("\tERROR: " + ex.Message);
                    SetDownloadButtonState(DownloadState.FAILED);

                    downloadHandler?.Invoke(this, null);
                    

                    return false;
                }
            }

            // Send back something once all the connection protocols are done
            return isDownloadComplete;
        }

        async void DownloadButtonClicked(object sender, EventArgs e)
        {
            try
            {
                var connectionTypes = CrossConnectivity.Current.ConnectionTypes;
                var connection = Connectivity.NetworkAccess;

                if (_course == null)
                {
                    using (_cts = new CancellationTokenSource())
                    {
                        // The lookup is awaited, so the Wi-Fi check below reads the course it found;
                        // a course it does not find is taken as not requiring Wi-Fi.
                        await _viewModel.GetAllCourses(_cts.Token);
                        _course = _viewModel.Courses?.Where(c => c.Id == CourseData.CourseId).FirstOrDefault();
                    }
                }

                WifiToggle = _course != null && _course.RequiresWiFi;

                bool isComplianceTablet = App.IsComplianceTablet;

                // Only compliance tablets enforce Wi-Fi, and only for courses that require it;
                // every other case accepts any connection that reports internet access.
                if (WifiToggle && isComplianceTablet)
                {
                    // user has to be be wifi connected to the internet in order to download or sync anything
                    if (connectionTypes.Contains(ConnectionType.WiFi) && connection == NetworkAccess.Internet)
                    {
                        try
                        {
                            var rtn = await DownloadCourse();
                        }
                        catch (Exception ex)
                        {
                            var errMsg = ex.Message;
                            Console.WriteLine("\tERROR: " + ex.Message);

                            SetDownloadButtonState(DownloadState.FAILED);
                        }
                    }
                    else
                    {
                        Console.WriteLine("ERROR: NO INTERNET");

                        if (isComplianceTablet)
                        {
                            _viewModel.ErrorMessage = "WIFI must be turned on in order to download courses.";
                        }

                        SetDownloadButtonState(DownloadState.FAILED);
                        // Unlike the other failure paths, this one passes event args so the
                        // listener can tell that Wi-Fi was required on a compliance tablet.
                        downloadHandler?.Invoke(this, new DownloadCourseEventArgs(true, _course.RequiresWiFi, isComplianceTablet));
                    }
                }
                else
                {
                    // user has to be connected to the internet in order to download or sync anything
                    if (connection == NetworkAccess.Internet)
                    {
                        // if we have internet, send off a wifi handler event incase the PageListing Changed Event has been set.
                        downloadHandler?.Invoke(this, null);

                        try
                        {
                            // download the course
                            var rtn = await DownloadCourse();
                        }
                        catch (Exception ex)
                        {
                            var errMsg = ex.Message;
                            Console.WriteLine("\tERROR: " + ex.Message);

                            SetDownloadButtonState(DownloadState.FAILED);
                        }
                    }
                    else
                    {
                        Console.WriteLine("ERROR: NO INTERNET");
                        SetDownloadButtonState(DownloadState.FAILED);
                    }
                }

               
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        // Simple enum for setting the states of the download / launch button
        public enum DownloadState { IDLE, AWAITING, DOWNLOADING, COMPLETE, FAILED }

        // Let's us set the state of the download button
        public void SetDownloadButtonState(DownloadState state)
        {
            // The state is stored before the icons change so listeners reading downloadState after
            // an event see the latest value.
            this.downloadState = state;

            switch (state)
            {
                case DownloadState.AWAITING:
                    this.DownloadButton_ls.Source = "download_progress_icon";
                    this.DownloadButton_pt.Source = "download_progress_icon";
                    break;
                case DownloadState.DOWNLOADING:
                    this.DownloadButton_ls.Source = "download_progress_icon";
                    this.DownloadButton_pt.Source = "download_progress_icon";
                    break;
                case DownloadState.COMPLETE:
                    this.DownloadButton_ls.Source = "download_complete_icon";
                    this.DownloadButton_pt.Source = "download_complete_icon";
                    break;
                // IDLE and FAILED share the plain download icon, so a failure looks like the start
                // state and the user can retry.
                default:
                    this.DownloadButton_ls.Source = "download_icon";
                    this.DownloadButton_pt.Source = "download_icon";
                    break;
            }
        }        

        // Just toggles the visibility of the landscape and portrait layouts
        public void AdjustLayout(bool isPortrait)
        {
            // Both layouts stay in the tree, and only one is visible; the _pt and _ls controls are
            // always updated in pairs so switching orientation shows the same values.
            PortraitDetail.IsVisible = isPortrait;
            LandscapeDetail.IsVisible = !isPortrait;
        }

        public DownloadState downloadState;
    }
}
