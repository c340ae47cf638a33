/*
 * Shows a user's course enrollments either as cards in a wrapping grid or as listings in a list,
 * with a filter picker, pull-to-refresh and download notices. On appearing it posts unsent offline
 * results, loads stored course rows and draws from them, then compares stored enrollments with the
 * service and refetches when their count, version or course time differs. With no stored rows, or
 * when App.courseUpdateFlag is set, it fetches enrollments, courses and per-course values from the
 * service, draws twice and saves local rows. The _isRunning flag keeps loads from overlapping,
 * CourseDatas holds the array each redraw reads, and notificationCard holds the single notice
 * overlay on screen.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Xaml;
using TrainingSystem;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;
using MilaTor.ViewModels;
using MilaTor.Scripts;
using MilaTor.Menus.Courses;
using MilaTor.Resources;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using MilaTor.Models;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoursesPage : ExtendedContentPage
    {
        /// <summary>
        /// Stored course rows for the user. GetDataFromLocalDB fills this list and recomputes each
        /// row's expiry flag, and BuildLocalCourseDataArray turns it into CourseData.
        /// </summary>
        public List<LocalCourseData> LocalCourseData { get; set; }
        /// <summary>
        /// Course list from the view model's GetAllCourses. Every card and listing is built with
        /// it, and both OnAppearing and GetAndDrawCourses replace it.
        /// </summary>
        IEnumerable<Course> Courses { get; set; }
        /// <summary>
        /// Set when the main display is under 900 tall. Xamarin.Essentials reports this height in
        /// pixels, not in device-independent units.
        /// </summary>
        bool isSmallDevice = false;
        AuthUser User { get; set; }
        /// <summary>
        /// Busy flag shared by OnAppearing, ExecuteRefreshCommand and FilterSelectedIndexChanged.
        /// While it is set, OnAppearing returns at once and the refresh command does nothing, so a
        /// second load does not start while one is running.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// Each fetch puts a new source here. OnAppearing and the Fetch Data helpers dispose theirs
        /// in a using block once the awaited call ends, and GetValuesForCourses also sets this
        /// field.
        /// </summary>
        CancellationTokenSource _cts;
        /// <summary>
        /// Page size and notice size, all captured in the AuthUser constructor and not recomputed
        /// when the page is resized.
        /// </summary>
        double _height, _width, _notyHeight, _notyWidth;
        /// <summary>
        /// The one notice overlay currently in FullLayout, or null. Every method that shows a
        /// notice removes the previous overlay first, and the dismiss handlers remove it and reset
        /// this to null.
        /// </summary>
        View notificationCard;
        private List<LocalCourseData> _localCourseData;
        private EngineApiService _engineApiService;
        /// <summary>
        /// CourseDatas is the array the filter handler draws from. It is rebuilt from local rows or
        /// from service enrollments, and a manual refresh sets it to null.
        /// </summary>
        CourseData[] CourseDatas, OfflineCourses;
        CourseViewModel _viewModel;
        Button toggleButton;
        Stopwatch stopwatch;

        /// <summary>
        /// True while the card grid is showing, false while the list is showing.
        /// </summary>
        bool isGridView = true;
        bool _firstLoad;
        bool _isRefreshing;
        Command _refreshCommand;

        /// <summary>
        /// These setters raise change notifications so that XAML bindings to the page update. The
        /// refresh views' own IsRefreshing values are set directly elsewhere in this class.
        /// </summary>
        public bool FirstLoad
        {
            get { return _firstLoad; }
            set
            {
                _firstLoad = value;
                OnPropertyChanged("FirstLoad");
            }
        }
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        /// <summary>
        /// The command is created on first read and reused afterwards. It starts
        /// ExecuteRefreshCommand only when no load is running.
        /// </summary>
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () =>
        {
            if (!_isRunning)
                await ExecuteRefreshCommand();
        }));
        /// <summary>
        /// Builds only the XAML. No view model, user or handler is set, unlike the AuthUser
        /// constructor, which wires the filter, size, download and refresh handlers.
        /// </summary>
        public CoursesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Main constructor. It sets up the header, the filter and the refresh views, and creates
        /// the view model from the user. Loading the courses waits for OnAppearing.
        /// </summary>
        public CoursesPage(AuthUser _userParam)
        {
            isGridView = true;
            stopwatch = new Stopwatch();
            stopwatch.Start();
            InitializeComponent();
            FirstLoad = true;

            NavigationPage.SetHasNavigationBar(this, false);

            // Sizes come from the app's main page at construction. For example, a 400 by 800 page
            // gives a notice card 320 wide and 280 tall.
            _height = Application.Current.MainPage.Height;
            _width = Application.Current.MainPage.Width;

            _notyHeight = 0.35 * _height;
            _notyWidth = 0.8 * _width;

            if (DeviceDisplay.MainDisplayInfo.Height < 900)
                isSmallDevice = true;

            // The page's XAML children are taken out and added back after the header, so the
            // header built in code sits at the top of PageLayout.
            var ogChildren = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();

            // The button starts with the list icon because the page opens in grid view.
            // ToggleCourseView swaps the icon on each tap.
            var headerView = ImageButtonMenuTitleView(this.Title, "listView_icon");
            PageLayout.Children.Add(headerView.view);
            headerView.imageButton.Clicked += ToggleCourseView;
            toggleButton = headerView.imageButton;

            for (int i = 0; i < ogChildren.Length; i++)
                PageLayout.Children.Add(ogChildren[i]);

            // The three filter texts map to indexes 0, 1 and 2. The switch in
            // FilterSelectedIndexChanged and the code that picks index 0 or 2 depend on this
            // order, so reordering the texts changes what each index means.
            string[] filterArray = new string[3] { "Active (Non-Expired)", "From Past 18 Months", "All Courses" };
            FilterPicker.ItemsSource = filterArray;
            if (Device.RuntimePlatform == Device.iOS)
            {
                FilterPicker.Margin = new Thickness(0, 5);
            }
            // The index is set before the change handler is attached, so this first selection
            // draws nothing.
            FilterPicker.SelectedIndex = 0;
            SizeChanged += OnSizeChanged;
            // Once this handler is attached, every later assignment to FilterPicker.SelectedIndex
            // in this page clears and redraws the cards and listings, except where the page
            // detaches it to set the index for cards it draws itself.
            FilterPicker.SelectedIndexChanged += FilterSelectedIndexChanged;

            // Finished downloads from the app-wide downloader reach OnFileDownloaded, which shows
            // either the completion notice or an error alert.
            App.Downloader.OnFileDownloaded += OnFileDownloaded;
            // The view model is built before the user check, which keeps a null user's error on it.
            BindingContext = _viewModel = new CourseViewModel(_userParam);
            if (_userParam == null)
                _viewModel.ErrorMessage = "User was null!";
            else
                User = _userParam;

            // The refresh views bind to the page, not to the view model. They start in the
            // refreshing state, so a spinner shows until the first load ends.
            RefreshView.BindingContext = this;
            RefreshView.IsRefreshing = true;
            ListRefreshView.BindingContext = this;
            ListRefreshView.IsRefreshing = true;
            RefreshView.Command = RefreshCommand;
            ListRefreshView.Command = RefreshCommand;
        }

        /// <summary>
        /// Builds the page around an existing view model and takes the user from it. As with the
        /// parameterless constructor, no handler, header or refresh command is set here.
        /// </summary>
        public CoursesPage(CourseViewModel viewModel)
        {
            isGridView = true;

            InitializeComponent();
            BindingContext = _viewModel = viewModel;
            User = viewModel.User;
        }

        /// <summary>
        /// Runs on every appearance unless a load is already in progress. It chooses between
        /// drawing from local data and fetching from the service. The busy flag is cleared only
        /// after every step awaited here has finished.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (_isRunning)
                return;
            // Clears the pause that OnDisappearing sets on the view model.
            _viewModel.IsPaused = false;
            _isRunning = true;
            FilterPicker.IsEnabled = false;
            FilterPicker.Opacity = 0.5;
            FilterPickerCV.Opacity = 0.5;
            if (!RefreshView.IsRefreshing && RefreshView.IsVisible)
                RefreshView.IsRefreshing = true;
            if (!ListRefreshView.IsRefreshing && ListRefreshView.IsVisible)
                ListRefreshView.IsRefreshing = true;
            CardLayout.Children.Clear();
            ListLayout.Children.Clear();

            // Courses is refreshed before local data is loaded, so cards drawn from stored rows
            // below receive the current course list.
            using (_cts = new CancellationTokenSource())
            {
                Courses = await _viewModel.GetAllCourses(_cts.Token);
            }

            // The steps run in order: player files are checked, unsent offline results are posted,
            // the local database is read, and finally the CourseData array is built from the
            // loaded rows.
            EngineApiService apiService = new EngineApiService();
            await apiService.CheckForPlayerFiles();
            await SyncOfflineData();
            await GetDataFromLocalDB();
            CourseDatas = BuildLocalCourseDataArray();

            // Local rows drive the first draw unless there are none, in which case
            // BuildLocalCourseDataArray returns null, or App.courseUpdateFlag asks for fresh data.
            // ExecuteRefreshCommand clears that flag after a service load.
            if (CourseDatas == null || App.courseUpdateFlag)
            {
                // Without a connection nothing is drawn, and only the connection notice is shown.
                if (ConnectionCheck())
                {
                    using (_cts = new CancellationTokenSource())
                    {
                        await GetAndDrawCourses(_cts);
                    }
                }
                else
                {
                    if (notificationCard != null)
                        FullLayout.Children.Remove(notificationCard);

                    var noty = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError, NotificationMessage.InternetConnection, "Dismiss", CardOfflineWarningDismisseClicked);
                    notificationCard = noty.overlay;
                    FullLayout.Children.Add(notificationCard);
                }
            }
            else
            {
                // With useLocal true, each active course's preview image and offline flag come
                // from stored course values, not from the service. A null result, which an empty
                // array produces, keeps the current array.
                var apiData = await GetValuesForCourses(CourseDatas, true);
                if (apiData != null)
                    CourseDatas = apiData;

                FilterPicker.IsEnabled = false;

                _isRunning = true;
                if (ListRefreshView.IsVisible)
                    ListRefreshView.IsRefreshing = false;
                if (RefreshView.IsRefreshing)
                    RefreshView.IsRefreshing = false;

                // Counts the active courses, skipping null entries, to choose the filter index
                // below.
                int activeCount = 0;
                List<CourseData> sortedCourses = new List<CourseData>();
                if (CourseDatas != null)
                {
                    foreach (var item in CourseDatas)
                    {
                        if (item != null && item.IsActive)
                        {
                            activeCount++;
                            sortedCourses.Add(item);
                        }
                    }
                }

                // When no course is active, the filter switches to All Courses so the list is not
                // empty. The index is changed without the handler, which then draws the list once.
                FilterPicker.SelectedIndexChanged -= FilterSelectedIndexChanged;
                if (activeCount <= 0)
                {
                    FilterPicker.SelectedIndex = 2;
                }
                else
                {
                    FilterPicker.SelectedIndex = 0;
                }
                FilterPicker.SelectedIndexChanged += FilterSelectedIndexChanged;
                // The handler is called directly to draw the chosen filter. It is async void and
                // waits 5 ms per course, so this call returns at its first wait, and the lines
                // below run while cards are still being added. Because _isRunning is set, the
                // handler leaves the flag for this method to clear.
                FilterSelectedIndexChanged(FilterPicker, new EventArgs());


                UpdateCardBasis();

                //Check for updates
                try
                {
                    // Service enrollments are compared with the stored ones. A difference in
                    // count, or in version or total course time for the same enrollment id,
                    // triggers a full fetch and redraw. For example, 5 enrollments from the
                    // service against 4 stored sets the count difference.
                    var enrollments = await GetEnrollmentsFromService();
                    bool CountDif = CompareEnrollmentCounts(enrollments, _viewModel.LocalEnrollments);
                    bool VersionDif = CompareEnrollmentVersions(enrollments, _viewModel.LocalEnrollments);
                    bool TimeDif = CompareEnrollmentTotalCourseTime(enrollments, _viewModel.LocalEnrollments);

                    if (CountDif || VersionDif || TimeDif)
                    {
                        using (_cts = new CancellationTokenSource())
                        {
                            await GetAndDrawCourses(_cts);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed comparison or fetch is only logged, and the locally drawn courses
                    // stay in place.
                    System.Console.WriteLine(e.Message);
                }
            }

            // Ends the load whichever branch ran, so OnAppearing and the refresh command can start
            // again.
            if (_isRunning)
                _isRunning = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The view model is paused while the page is off screen, and OnAppearing clears the
            // pause.
            _viewModel.IsPaused = true;
        }

        // Return true if you don't want to go back
        protected override bool OnBackButtonPressed()
        {
            var pages = Navigation.NavigationStack;
            var navPages = Navigation.NavigationStack.Where(p => p is CoursesPage).ToList();

            // The page is popped only when something lies beneath it in the stack. Either way the
            // back press is consumed, so the navigation page does not pop a second time.
            if (pages.Count > 1)
            {
                Navigation.PopAsync();
                return true;
            }
            return true;
        }


        /// <summary>
        /// Pull-to-refresh handler. A RefreshView sets its own IsRefreshing when pulled, so if a
        /// load is already running the spinners are switched off here and nothing else happens.
        /// Otherwise it clears both layouts, drops CourseDatas and always fetches from the service.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            if (_isRunning)
            {
                if (RefreshView.IsVisible)
                    RefreshView.IsRefreshing = false;
                if (ListRefreshView.IsVisible)
                    ListRefreshView.IsRefreshing = false;

                return;
            }

            _isRunning = true;

            if (!RefreshView.IsRefreshing && RefreshView.IsVisible)
                RefreshView.IsRefreshing = true;
            if (!ListRefreshView.IsRefreshing && ListRefreshView.IsVisible)
                ListRefreshView.IsRefreshing = true;

            FilterPicker.IsEnabled = false;
            FilterPicker.Opacity = 0.5;
            FilterPickerCV.Opacity = 0.5;
            CardLayout.Children.Clear();
            ListLayout.Children.Clear();
            CourseDatas = null;

            using (_cts = new CancellationTokenSource())
            {
                await GetAndDrawCourses(_cts);
            }

            // After a service load the update flag is cleared, so the next OnAppearing can draw
            // from local rows again.
            App.courseUpdateFlag = false;

            _isRunning = false;
            RefreshView.IsEnabled = true;
            if (RefreshView.IsRefreshing)
                RefreshView.IsRefreshing = false;
            if (ListRefreshView.IsRefreshing)
                ListRefreshView.IsRefreshing = false;
        }

        #region Event handlers
        /// <summary>
        /// Switches between the card grid and the list. The header icon shows the view the next tap
        /// switches to: the list icon in grid view and the grid icon in list view. Both spinners
        /// are switched off on every toggle.
        /// </summary>
        private void ToggleCourseView(object sender, EventArgs e)
        {
            isGridView = !isGridView;

            toggleButton.ImageSource = isGridView ? "listView_icon" : "gridView_icon";
            CardScrollView.IsVisible = isGridView;
            RefreshView.IsVisible = isGridView;
            if (RefreshView.IsRefreshing)
                RefreshView.IsRefreshing = false;

            if (ListRefreshView.IsRefreshing)
                ListRefreshView.IsRefreshing = false;
            ListRefreshView.IsVisible = !isGridView;
            ListScrollView.IsVisible = !isGridView;
        }

        private async void UpdateCoursesButton(System.Object sender, EventArgs e)
        {
            await UpdateCourses();
        }
        #endregion

        #region Update Courses
        /// <summary>
        /// Fetches one course's data from the app's web request manager and appends a card and a
        /// listing for it. Unlike DrawCardAndListing, it attaches no download or error handler to
        /// them.
        /// </summary>
        private async Task UpdateCourses()
        {
            var courseData = await App.webRequestManager.GetDataAsync();
            CardLayout.Children.Add(new CourseCard(courseData, User, this.Courses));
            ListLayout.Children.Add(new CourseListing(courseData, Height > Width, User, Courses));
        }
        #endregion

        #region UpdateCardBasis
        /// <summary>
        /// Sizes each card as a fraction of a row. cardsPerLine is the number of 325-wide cards
        /// that fit, with a minimum of 1. A width of 700 gives floor(2.15) = 2 and a basis of 0.5 -
        /// 0.001 = 0.499, so two cards share a row without their total reaching 100 percent. A
        /// width under 325, or the -1 width of a layout not yet measured, gives one card per row at
        /// 0.999.
        /// </summary>
        void UpdateCardBasis()
        {
            double minCardSize = 325;
            double cardsPerLine = Math.Max(Math.Floor(CardLayout.Width / minCardSize), 1);

            for (int i = 0; i < CardLayout.Children.Count; i++)
            {
                FlexLayout.SetBasis(CardLayout.Children[i], new FlexBasis((float)(1 / cardsPerLine) - 0.001f, true));
                // Every card gets CourseCard.DefaultHeight, so the rows line up whatever the
                // content.
                CardLayout.Children[i].HeightRequest = CourseCard.DefaultHeight;
            }

            // In portrait the header stacks vertically, and in landscape it stacks horizontally.
            HeaderLayout.Orientation = Height > Width ? StackOrientation.Vertical : StackOrientation.Horizontal;
        }

        #endregion

        #region Event handlers
        /// <summary>
        /// On resize the card bases are recomputed and each CourseListing is told whether the page
        /// is now in portrait. Other children of ListLayout are skipped.
        /// </summary>
        void OnSizeChanged(object sender, EventArgs e)
        {
            UpdateCardBasis();

            for (int i = 0; i < ListLayout.Children.Count; i++)
            {
                if (ListLayout.Children[i].GetType() == typeof(CourseListing))
                {
                    (ListLayout.Children[i] as CourseListing).AdjustLayout(Height > Width);
                }
            }
        }

        /// <summary>
        /// Download handler shared by cards and listings. The exact runtime type picks the branch,
        /// so a subclass of either type matches neither. AWAITING or DOWNLOADING shows the
        /// in-progress notice and sets the sender's button to DOWNLOADING, FAILED shows the failure
        /// notice, and any other state shows the completion notice.
        /// </summary>
        async void CardDownloadStarted(object sender, DownloadCourseEventArgs e)
        {
            if (sender.GetType() == typeof(CourseCard))
            {
                var card = sender as CourseCard;
                if (card.downloadState == CourseCard.DownloadState.AWAITING || card.downloadState == CourseCard.DownloadState.DOWNLOADING)
                {
                    if (notificationCard != null)
                    {
                        FullLayout.Children.Remove(notificationCard);
                        notificationCard = null;
                    }

                    var noty = CreateNotificationCard("Download in Progress",
                                                "Your course is being downloaded. You will receive a notification when it is completed.",
                                                "Dismiss", "", "MilaTor.Resources.card_dlStarted.png");
                    notificationCard = noty.overlay;
                    // The card is centred horizontally at the top with an absolute size taken from
                    // the notice dimensions, while the overlay spans all of FullLayout. With
                    // PositionProportional, an x of 0.5 centres a 320-wide card at any width.
                    AbsoluteLayout.SetLayoutFlags(noty.card, AbsoluteLayoutFlags.PositionProportional);
                    AbsoluteLayout.SetLayoutBounds(noty.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));
                    AbsoluteLayout.SetLayoutFlags(noty.overlay, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(noty.overlay, new Rectangle(0, 0, 1, 1));

                    // Dismiss removes the overlay through CardButton1Clicked.
                    noty.button1.Clicked += CardButton1Clicked;

                    FullLayout.Children.Add(notificationCard);
                    card.SetDownloadButtonState(CourseCard.DownloadState.DOWNLOADING);
                }
                else if (card.downloadState == CourseCard.DownloadState.FAILED)
                {
                    CardDownloadFailed(sender, e);
                }
                else
                {
                    CardDownloadComplete(sender, e);
                }
            }
            else if (sender.GetType() == typeof(CourseListing))
            {
                var listing = sender as CourseListing;
                if (listing.downloadState == CourseListing.DownloadState.AWAITING || listing.downloadState == CourseListing.DownloadState.DOWNLOADING)
                {
                    if (notificationCard != null)
                    {
                        FullLayout.Children.Remove(notificationCard);
                        notificationCard = null;
                    }
                    var noty = CreateNotificationCard("Download in Progress",
                                    "Your course is being downloaded. You will receive a notification when it is completed.",
                                    "Dismiss", "", "MilaTor.Resources.card_dlStarted.png");
                    notificationCard = noty.overlay;
                    AbsoluteLayout.SetLayoutFlags(noty.card, AbsoluteLayoutFlags.PositionProportional);
                    AbsoluteLayout.SetLayoutBounds(noty.card, new Rectangle(0.5, 0, _notyWidth, _notyWidth));
                    AbsoluteLayout.SetLayoutFlags(noty.overlay, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(noty.overlay, new Rectangle(0, 0, 1, 1));

                    noty.button1.Clicked += CardButton1Clicked;

                    FullLayout.Children.Add(notificationCard);
                    listing.SetDownloadButtonState(CourseListing.DownloadState.DOWNLOADING);
                }
                else if (listing.downloadState == CourseListing.DownloadState.FAILED)
                {
                    CardDownloadFailed(sender, e);
                }
                else
                {
                    CardDownloadComplete(sender, e);
                }
            }
        }

        /// <summary>
        /// Parameterless form used by OnFileDownloaded, where no card is known. It shows the same
        /// completion notice as the overload below.
        /// </summary>
        void CardDownloadComplete()
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }

            var noty = CreateNotificationCard("Download Complete!",
                                        "Your course has been downloaded successfully.",
                                        "Dismiss", "", "MilaTor.Resources.card_dlComplete.png");
            notificationCard = noty.overlay;
            AbsoluteLayout.SetLayoutFlags(noty.card, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(noty.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));
            AbsoluteLayout.SetLayoutFlags(noty.overlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(noty.overlay, new Rectangle(0, 0, 1, 1));

            noty.button1.Clicked += CardButton1Clicked;

            FullLayout.Children.Add(notificationCard);
        }

        /// <summary>
        /// Shows the failure notice. The WiFi message appears only when event data is present and
        /// marks both a compliance tablet and a WiFi requirement. A null event, or either flag off,
        /// gives the general retry message.
        /// </summary>
        void CardDownloadFailed(object sender, DownloadCourseEventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }

            string warningMessage = "";
            if (e != null && e.ComplienceTablet == true && e.RequiresWifi == true)
            {
                warningMessage = "WIFI must be turned on in order to download courses.";
            }
            else
            {
                warningMessage = "There was an issue downloading your course, please try again. If this persists please contact your administrator.";
            }

            var noty = CreateNotificationCard("Download Failed",
                                warningMessage,
                                "Dismiss", "", "MilaTor.Resources.card_dlStarted.png");
            notificationCard = noty.overlay;
            AbsoluteLayout.SetLayoutFlags(noty.card, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(noty.card, new Rectangle(0.5, 0, _notyWidth, _notyWidth));
            AbsoluteLayout.SetLayoutFlags(noty.overlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(noty.overlay, new Rectangle(0, 0, 1, 1));

            noty.button1.Clicked += CardButton1Clicked;

            FullLayout.Children.Add(notificationCard);
        }

        /// <summary>
        /// Overload used by CardDownloadStarted for any state other than waiting, downloading or
        /// failed. It does not read the sender or the event data.
        /// </summary>
        void CardDownloadComplete(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }

            var noty = CreateNotificationCard("Download Complete!",
                                        "Your course has been downloaded successfully.",
                                        "Dismiss", "", "MilaTor.Resources.card_dlComplete.png");
            notificationCard = noty.overlay;
            AbsoluteLayout.SetLayoutFlags(noty.card, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(noty.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));
            AbsoluteLayout.SetLayoutFlags(noty.overlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(noty.overlay, new Rectangle(0, 0, 1, 1));

            noty.button1.Clicked += CardButton1Clicked;

            FullLayout.Children.Add(notificationCard);
        }
        #endregion

        #region Download Manager Overrides
        /// <summary>
        /// Handles files finished by App.Downloader. A saved file shows the completion notice, and
        /// otherwise an alert reports the save error. The alert is started without being awaited,
        /// so the handler returns at once.
        /// </summary>
        protected override void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            if (e.FileSaved)
            {
                Console.WriteLine("File Downloaded");
                CardDownloadComplete();
            }
            else
            {
                DisplayAlert("DRALELIA Mobile App",
                            "Error while saving the file",
                            "Close");
            }
        }
        #endregion

        /// <summary>
        /// Unzips master.zip through UnzipCourseManager. A non-empty returned string counts as
        /// success, and a null or empty one as failure.
        /// </summary>
        async void UnzipTest()
        {
            var result = await UnzipCourseManager.UnzipCourse("master.zip");

            Console.WriteLine(result);
            if (!string.IsNullOrEmpty(result))
            {
                await DisplayAlert("DRALELIA Mobile App",
                                "Download and Unzip Successful",
                                  "Close");
            }
            else
            {
                await DisplayAlert("DRALELIA Mobile App",
                                 "Failed to Unzip File",
                                 "Close");
            }
        }

        #region Filter Selection Change
        /// <summary>
        /// This handler disables the picker and marks the page as running while it redraws, then
        /// re-enables the picker at the end even if drawing threw. Called within a load, it leaves
        /// the running flag for the load to clear.
        /// </summary>
        private async void FilterSelectedIndexChanged(object sender, EventArgs e)
        {
            // The flag's value on entry tells whether a load called this handler, and that value
            // decides at the end whether to clear it.
            bool loading = _isRunning;
            _isRunning = true;
            FilterPicker.IsEnabled = false;
            FilterPicker.Opacity = 0.5;
            FilterPickerCV.Opacity = 0.5;
            if (!RefreshView.IsRefreshing && RefreshView.IsVisible)
                RefreshView.IsRefreshing = true;
            if (!ListRefreshView.IsRefreshing && ListRefreshView.IsVisible)
                ListRefreshView.IsRefreshing = true;

            try
            {
                CardLayout.Children.Clear();
                ListLayout.Children.Clear();

                // If CourseDatas is null this loop throws and the catch below swallows the
                // exception. The layouts then stay empty, and the picker is re-enabled.
                int activeCount = 0;
                foreach (var item in CourseDatas)
                {
                    if (item.IsActive)
                        activeCount++;
                }

                switch (FilterPicker.SelectedIndex)
                {
                    case 0: //Active (Non-Expired)
                        for (int i = 0; i < CourseDatas.Length; i++)
                        {
                            if (CourseDatas[i].IsActive && activeCount > 0)
                                DrawCardAndListing(CourseDatas[i]);

                            // Each course waits 5 ms, including courses that are not drawn, so 40
                            // courses take at least 200 ms and the layout can update between
                            // items.
                            await Task.Delay(5);
                        }
                        break;
                    case 1: // From Past 18 months
                        for (int i = 0; i < CourseDatas.Length; i++)
                        {
                            // Keeps courses whose sort date is on or after midnight today minus
                            // 540 days, the span the picker calls 18 months. A course sorted on
                            // exactly that cutoff is kept, because Compare returns 0.
                            if (DateTime.Compare(CourseDatas[i].SortDateTime, DateTime.Today - TimeSpan.FromDays(540)) >= 0)
                                DrawCardAndListing(CourseDatas[i]);
                            await Task.Delay(5);
                        }
                        break;
                    case 2: // All Courses
                        for (int i = 0; i < CourseDatas.Length; i++)
                        {
                            DrawCardAndListing(CourseDatas[i]);
                            await Task.Delay(5);
                        }
                        break;
                    default:
                        break;
                }

                // Bases are set after all items are added, so every card gets the same row
                // fraction.
                UpdateCardBasis();
            }
            catch (Exception ex)
            {
                // Any failure while drawing stops here, so the code below still stops the spinners
                // and restores the picker.
                var msg = ex.Message;
            }

            if (ListRefreshView.IsRefreshing)
                ListRefreshView.IsRefreshing = false;
            if (RefreshView.IsRefreshing)
                RefreshView.IsRefreshing = false;

            if (!loading)
                _isRunning = false;
            FilterPicker.IsEnabled = true;
            FilterPicker.Opacity = 1;
            FilterPickerCV.Opacity = 1;
        }
        #endregion

        /// <summary>
        /// Builds a card and a listing for one course and adds them to the two layouts, so both
        /// views show the same set. The card reports downloads and errors, the listing only
        /// downloads. An exception in either constructor is logged, and the rest of that course's
        /// steps are skipped.
        /// </summary>
        private void DrawCardAndListing(CourseData data)
        {
            try
            {

                CourseCard c = new CourseCard(data, User, this.Courses);
                c.downloadHandler += CardDownloadStarted;
                c.errorHandler += HandleCardErrors;
                CardLayout.Children.Add(c);
                CourseListing l = new CourseListing(data, Height > Width, User, Courses);
                l.downloadHandler += CardDownloadStarted;
                ListLayout.Children.Add(l);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message ?? "");
            }
        }

        /// <summary>
        /// Shows a general error notice for any card error, replacing the current notice.
        /// </summary>
        private void HandleCardErrors(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }

            var noty = CreateNotificationCard("Error!",
                                "Something went wrong",
                                "Dismiss", "", "");
            notificationCard = noty.overlay;
            AbsoluteLayout.SetLayoutFlags(noty.card, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(noty.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));
            AbsoluteLayout.SetLayoutFlags(noty.overlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(noty.overlay, new Rectangle(0, 0, 1, 1));

            noty.button1.Clicked += CardButton1Clicked;

            FullLayout.Children.Add(notificationCard);
        }

        /// <summary>
        /// Dismiss handler for every notice on this page except the offline warning, which has its
        /// own handler with the same body.
        /// </summary>
        private void CardButton1Clicked(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }
        }

        private void CardOfflineWarningDismisseClicked(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }
        }

        #region Get All Courses

        /// <summary>
        /// This fetches enrollments and then courses, draws a first pass, fetches each active
        /// course's values, saves local rows and redraws. A null or empty enrollment result shows
        /// the no-enrollments notice and label; any other failure shows the request error notice.
        /// </summary>
        async Task GetAndDrawCourses(CancellationTokenSource cts)
        {
            try
            {
                var enrollments = await _viewModel.GetEnrollmentsAsync(cts.Token);

                if (enrollments != null && enrollments.Count() > 0)
                {
                    CourseDatas = BuildCourseDataFromEnrollments(enrollments);

                    #region Course Service

                    // Enrollments must exist before courses are fetched. The courses supply each
                    // enrollment's name, description and version.
                    var courses = await _viewModel.GetAllCourses(cts.Token);

                    if (courses != null)
                    {
                        Courses = courses;

                        List<string> descriptions = new List<string>();
                        foreach (var course in courses)
                        {
                            if (course.Description != null || !String.IsNullOrEmpty(course.Description))
                                descriptions.Add(course.Description);
                        }

                        // InjectCourses fills CourseDatas in place and returns it. When the course
                        // list is empty it returns null, and the method then returns once the
                        // layouts are cleared.
                        var apiData = InjectCourses(CourseDatas, courses);

                        CardLayout.Children.Clear();
                        ListLayout.Children.Clear();

                        await Task.Delay(10);

                        if (apiData == null)
                        {
                            return;
                        }

                        if (ListRefreshView.IsVisible)
                            ListRefreshView.IsRefreshing = false;
                        if (RefreshView.IsRefreshing)
                            RefreshView.IsRefreshing = false;

                        // Active courses are counted once, and the second draw below reuses the
                        // count, since fetching values does not change IsActive.
                        int activeCount = 0;
                        foreach (var item in apiData)
                        {
                            if (item.IsActive)
                                activeCount++;
                        }

                        // When no course is active, the inactive ones are drawn under All Courses.
                        // Otherwise only active ones are drawn under the Active filter. The index
                        // is set without the handler, which would redraw beside this loop.
                        FilterPicker.SelectedIndexChanged -= FilterSelectedIndexChanged;
                        if (activeCount <= 0)
                        {
                            for (int i = 0; i < apiData.Length; i++)
                            {
                                if (!apiData[i].IsActive)
                                {
                                    FilterPicker.SelectedIndex = 2;
                                    DrawCardAndListing(apiData[i]);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < apiData.Length; i++)
                            {
                                if (apiData[i].IsActive)
                                {
                                    FilterPicker.SelectedIndex = 0;
                                    DrawCardAndListing(apiData[i]);
                                }
                            }
                        }
                        FilterPicker.SelectedIndexChanged += FilterSelectedIndexChanged;

                        // First pass: cards appear from enrollment and course data before the
                        // slower per-course value requests below.
                        UpdateCardBasis();

                        // Fetches each active course's preview image and offline readiness from
                        // the service, then makes the result the page's array.
                        apiData = await GetValuesForCourses(apiData, false);
                        CourseDatas = apiData;

                        // Saves one local row per enrollment. A new row is written when none is
                        // stored. A stored row is replaced, keeping its Id, only when TimeInCourse
                        // changed. New rows whose CourseId is null are not saved.
                        for (int i = 0; i < CourseDatas.Length; i++)
                        {
                            var item = await App.Database.GetCourseDataByEnrollmentId(CourseDatas[i].EnrollmentId);

                            if (item == null)
                            {
                                var data = new LocalCourseData(CourseDatas[i]);
                                if (data != null && data.CourseId != null)
                                    await App.Database.SaveLocalCourseDataAsync(data);
                            }
                            else
                            {
                                if (item.TimeInCourse != CourseDatas[i].TimeInCourse)
                                {
                                    var data = new LocalCourseData(CourseDatas[i]) { Id = item.Id };
                                    await App.Database.SaveLocalCourseDataAsync(data);
                                }
                            }
                            // An engine course item is created only when none is stored for this
                            // enrollment. Its package name and course id are both the CourseId,
                            // and it starts as not sent. A LaunchUrl that System.Uri cannot parse
                            // throws here, and the outer catch shows the request error notice.
                            var findCourseItem = await App.Database.GetCourseItemsByEnrollmentID(CourseDatas[i].EnrollmentId);
                            if (findCourseItem == null)
                            {
                                //We didn't find anythin from engine storage
                                var courseItem = new CourseItem();
                                courseItem.Title = CourseDatas[i].Name;
                                courseItem.Description = CourseDatas[i].Description;
                                courseItem.PackageName = CourseDatas[i].CourseId;
                                courseItem.CourseId = CourseDatas[i].CourseId;
                                courseItem.SentToServer = false;
                                courseItem.Version = CourseDatas[i].CourseVersion;
                                var uri = new Uri(CourseDatas[i].LaunchUrl);
                                // The launch URL's query is parsed, and its "registration" parameter
                                // becomes the engine registration id.
                                var results = System.Web.HttpUtility.ParseQueryString(uri.Query);
                                // For a query such as ?registration=abc&mode=x this reads abc.
                                // With no such parameter it gives null.
                                var id = results.Get("registration");
                                courseItem.EngineRegistrationId = id;

                                var res = 0;
                                if ((courseItem.CourseId != null) && (courseItem != null))
                                {
                                    res = await App.Database.SaveLocalCourseItemAsync(courseItem);
                                }
                                // A save that returns 0 is only logged, and the loop goes on to
                                // the next course.
                                if (res == 0)
                                {
                                    Console.WriteLine("\tERROR: There was an issue insertering the course item to the local DB");
                                }
                            }
                        }

                        FilterPicker.IsEnabled = true;
                        FilterPicker.Opacity = 1;
                        FilterPickerCV.Opacity = 1;

                        // Second pass: the layouts are cleared and redrawn with the same filter
                        // rule, so the cards are rebuilt from data that now includes the fetched
                        // values.
                        CardLayout.Children.Clear();
                        ListLayout.Children.Clear();

                        FilterPicker.SelectedIndexChanged -= FilterSelectedIndexChanged;
                        if (activeCount <= 0)
                        {
                            for (int i = 0; i < apiData.Length; i++)
                            {
                                if (!apiData[i].IsActive)
                                {
                                    FilterPicker.SelectedIndex = 2;
                                    DrawCardAndListing(apiData[i]);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < apiData.Length; i++)
                            {
                                if (apiData[i].IsActive)
                                {
                                    FilterPicker.SelectedIndex = 0;
                                    DrawCardAndListing(apiData[i]);
                                }
                            }
                        }
                        FilterPicker.SelectedIndexChanged += FilterSelectedIndexChanged;

                        UpdateCardBasis();

                        if (ListRefreshView.IsRefreshing)
                            ListRefreshView.IsRefreshing = false;
                        if (RefreshView.IsRefreshing)
                            RefreshView.IsRefreshing = false;
                    }
                    #endregion

                    else
                    {
                        // Enrollments arrived but the course list was null. The course value error
                        // notice replaces any current notice, and only the grid spinner is
                        // stopped.
                        if (notificationCard != null)
                            FullLayout.Children.Remove(notificationCard);

                        var noty = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Warning, NotificationMessage.CourseValueReturnError, "Dismiss", CardButton1Clicked);
                        notificationCard = noty.overlay;
                        FullLayout.Children.Add(notificationCard);
                        RefreshView.IsRefreshing = false;
                        return;
                    }
                }
                else
                {
                    // The label keeps the no-enrollments message visible after the notice is
                    // dismissed.
                    if (notificationCard != null)
                        FullLayout.Children.Remove(notificationCard);

                    var noty = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Warning, NotificationMessage.NoEnrollments, "Dismiss", CardButton1Clicked);
                    notificationCard = noty.overlay;
                    FullLayout.Children.Add(notificationCard);
                    RefreshView.IsRefreshing = false;

                    lblEnrollments.Text = NotificationMessage.NoEnrollments.Value;
                    lblEnrollments.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception lands here, including a date parse failure or a failed request.
                // The picker is re-enabled and only the grid spinner is stopped.
                Console.WriteLine(ex.Message);

                if (notificationCard != null)
                    FullLayout.Children.Remove(notificationCard);

                var noty = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Warning, NotificationMessage.RequestError, "Dismiss", CardButton1Clicked);
                notificationCard = noty.overlay;
                FullLayout.Children.Add(notificationCard);
                RefreshView.IsRefreshing = false;
                FilterPicker.IsEnabled = true;
                FilterPicker.Opacity = 1;
                FilterPickerCV.Opacity = 1;
            }

        }
        #endregion Get All Courses

        #region Offline Mode 

        /// <summary>
        /// Posts unsent offline results for the user's downloads. An item qualifies when it is not
        /// yet sent and has both runtime XML and a player configuration. Success marks it sent with
        /// a UTC sync date, every qualifying item is saved either way, and the outcome is only
        /// logged.
        /// </summary>
        async Task SyncOfflineData()
        {
            if (_engineApiService == null)
            {
                _engineApiService = new EngineApiService();
            }
            // A page without a user has no downloads of its own to sync.
            if (User == null)
                return;
            var results = await _engineApiService.GetDownloadsFromStorage(User.Id);
            bool itemsNeedSync = false;
            bool didSyncCourse = false;
            bool didSyncAll = true;

            foreach (var _item in results)
            {
                if (_item.SentToServer == false && _item.RuntimeXml != null && _item.PlayerConfiguration != null)
                {
                    itemsNeedSync = true;
                    var sync = await _engineApiService.PostResultsToEngine(_item.EngineRegistrationId, _item.RuntimeXml);
                    if (sync)
                    {
                        _item.SentToServer = true;
                        _item.SyncDate = DateTime.UtcNow;
                        didSyncCourse = true;
                    }
                    else
                    {
                        didSyncAll = false;
                    }

                    await App.Database.SaveCourseItemAsync(_item);
                }
            }

            // The log tells apart all synced, some synced and none synced. With no qualifying item
            // nothing is logged.
            if (itemsNeedSync)
            {
                if (didSyncAll)
                {
                    Console.WriteLine("============ Synced offline courses successfully =============");
                }
                else if (didSyncCourse)
                {
                    Console.WriteLine("============ Some Courses Failed to Sync, please try again =============");
                }
                else
                {
                    Console.WriteLine("============ Courses failed to sync, please try again =============");
                }
            }
        }


        /// <summary>
        /// Turns service enrollments into CourseData, storing the array in CourseDatas as well as
        /// returning it.
        /// </summary>
        private CourseData[] BuildCourseDataFromEnrollments(IEnumerable<Enrollment> enrollments)
        {
            if (enrollments.Count() > 0 && enrollments != null)
            {
                CourseDatas = new CourseData[enrollments.Count()];
                var i = 0;
                foreach (var enrollment in enrollments)
                {
                    CourseData courseData = new CourseData();
                    courseData.CourseId = enrollment.CourseId;
                    courseData.EnrollmentId = enrollment.Id;
                    courseData.EnrollmentVersion = enrollment.Version;

                    // A threshold of -2 is shown as a required score of 0. Any other value is
                    // shown as is, so 80 becomes "80".
                    courseData.RequiredScore = enrollment.ThresholdScore == -2 ? "0" : $"{enrollment.ThresholdScore}";

                    courseData.CourseEnrollmentValues = enrollment.EnrollmentValues;

                    // StartedUTC is used when present. Only the text before its first space is
                    // kept and parsed, so a value made of a date, a space and a time gives just
                    // the date. Without it the start date shows "--", and EnrolledUTC, cut the
                    // same way, sets the start and sort times.
                    if (enrollment.EnrollmentValues.Contains(enrollment.EnrollmentValues.Where(e => e.Key == "StartedUTC").FirstOrDefault()))
                    {
                        courseData.StartDate = enrollment.EnrollmentValues.Where(e => e.Key == "StartedUTC").FirstOrDefault().Value;
                        courseData.StartDate = courseData.StartDate.Substring(0, courseData.StartDate.IndexOf(" "));
                        courseData.CourseStartTime = DateTime.Parse(courseData.StartDate);
                        courseData.SortDateTime = DateTime.Parse(courseData.StartDate);
                    }
                    else
                    {
                        courseData.StartDate = "--";
                        var sortDate = enrollment.EnrollmentValues.Where(e => e.Key == "EnrolledUTC").FirstOrDefault().Value;
                        sortDate = sortDate.Substring(0, sortDate.IndexOf(" "));
                        courseData.CourseStartTime = DateTime.Parse(sortDate);
                        courseData.SortDateTime = DateTime.Parse(sortDate);
                    }

                    // ExpirationUTC, PrereqsSatisfied, ScormPlayer and ScormPackage are read
                    // without a presence check, so a failure here reaches the catch in
                    // GetAndDrawCourses. The expiration keeps the full value, time included.
                    courseData.Expiration = DateTime.Parse(enrollment.EnrollmentValues.Where(e => e.Key == "ExpirationUTC").FirstOrDefault().Value);

                    courseData.IsActive = true;

                    // PreqsCompleted is set only when PrereqsSatisfied has a value, and only the
                    // exact text True counts. Otherwise PreqsCompleted keeps its default.
                    if (!String.IsNullOrEmpty(enrollment.EnrollmentValues.Where(e => e.Key == "PrereqsSatisfied").FirstOrDefault().Value))
                    {
                        courseData.PreqsCompleted = (enrollment.EnrollmentValues.Where(e => e.Key == "PrereqsSatisfied").FirstOrDefault().Value == "True" ? true : false);
                    }

                    // TotalCourseTime is a count of seconds, so "90" becomes a minute and a half.
                    // An empty value gives zero.
                    courseData.TimeInCourse = String.IsNullOrEmpty(enrollment.TotalCourseTime) ? TimeSpan.Zero : TimeSpan.FromSeconds(Convert.ToDouble(enrollment.TotalCourseTime));

                    // CompletedUTC sets the completion date from the text before its first space
                    // and the completion time from the full value. Without CompletedUTC the date
                    // shows "--".
                    if (enrollment.EnrollmentValues.Contains(enrollment.EnrollmentValues.Where(e => e.Key == "CompletedUTC").FirstOrDefault()))
                    {
                        courseData.CompletionDate = enrollment.EnrollmentValues.Where(e => e.Key == "CompletedUTC").FirstOrDefault().Value.ToString();
                        courseData.CompletionDate = courseData.CompletionDate.Substring(0, courseData.CompletionDate.IndexOf(" "));
                        courseData.CourseCompleteTime = DateTime.Parse(enrollment.EnrollmentValues.Where(e => e.Key == "CompletedUTC").FirstOrDefault().Value);
                    }
                    else
                        courseData.CompletionDate = "--";

                    var launchUrl = enrollment.EnrollmentValues.Where(e => e.Key == "ScormPlayer").FirstOrDefault().Value;
                    courseData.LaunchUrl = launchUrl;
                    // The package's download context is stored and pointed at the same location as
                    // DownloadZip.
                    var downloadZip = enrollment.EnrollmentValues.Where(e => e.Key == "ScormPackage").FirstOrDefault().FileDownloadContext.LocationUri;
                    courseData.DownloadZip = downloadZip;

                    courseData.CourseFileRetrievalContext = enrollment.EnrollmentValues.Where(e => e.Key == "ScormPackage").FirstOrDefault().FileDownloadContext;
                    courseData.CourseFileRetrievalContext.LocationUri = downloadZip;


                    courseData.Score = String.IsNullOrEmpty(enrollment.Score) ? "--" : $"{enrollment.Score}";

                    CourseDatas[i] = courseData;

                    // The loop stops once i reaches the enrollment count, so at most that many
                    // entries are written. The count is re-evaluated on each pass.
                    if (++i == enrollments.Count())
                    {
                        i = 0; break;
                    }
                }

                // Every course starts active above. Here it becomes inactive once the current
                // local time is past its parsed expiration. An expiration equal to now stays
                // active.
                foreach (var item in CourseDatas)
                {
                    var expDate = item.CourseEnrollmentValues
                                    .Where(e => e.Key == "ExpirationUTC")
                                    .FirstOrDefault()
                                    .Value;

                    if (DateTime.Now.CompareTo(DateTime.Parse(expDate)) >= 1)
                        item.IsActive = false;
                    else
                        item.IsActive = true;
                }

                return CourseDatas;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Copies each matching course's name, description and version into the CourseData with the
        /// same CourseId, changing and returning the given array. Descriptions default to "Default
        /// Description". A stored course value with the same CourseId then supplies the preview
        /// image, and IsRigPass supplies PreqsCompleted, with the last match winning. An empty
        /// course list returns null.
        /// </summary>
        private CourseData[] InjectCourses(CourseData[] courseDatas, IEnumerable<Course> courses)
        {
            // Entries without a CourseId are only logged. They match no course, so they get no
            // name.
            foreach (var item in courseDatas)
            {
                if (item.CourseId == null)
                {
                    Console.WriteLine("Missing an ID");
                }
            }

            if (courses.Count() > 0)
            {
                foreach (var course in courses)
                {
                    if (course.Name == null || String.IsNullOrEmpty(course.Name))
                        Console.WriteLine("ERROR: A Course with the ID of " + course.Id + " doest not have a name...this is a problem.");
                    foreach (var data in courseDatas)
                    {
                        if (course.Id == data.CourseId)
                        {
                            data.Name = course.Name;
                            data.Description = String.IsNullOrEmpty(course.Description) ? "Default Description" : course.Description;
                            data.CourseVersion = course.Version;

                            if (_viewModel.LocalCourseValues.Count > 0)
                            {
                                foreach (var value in _viewModel.LocalCourseValues)
                                {
                                    if (value.CourseId == course.Id)
                                    {
                                        //Set preview Image URL
                                        data.PreviewImageUrl = value.PreviewImgUrl;
                                        data.PreqsCompleted = value.IsRigPass;
                                    }
                                }
                            }
                        }
                    }
                }

                Console.WriteLine("-----------------------------------------------");

                List<CourseData> textNotFound = new List<CourseData>();
                List<string> descNotFound = new List<string>();
                List<string> idNotFound = new List<string>();

                foreach (var item in courseDatas)
                {
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        textNotFound.Add(item);
                        descNotFound.Add(item.CourseId);
                        idNotFound.Add(item.EnrollmentId);
                    }
                }

                Console.WriteLine("-----------------------------------------------");

                var totalNames = descNotFound.Count();
                var totalEnrollment = idNotFound.Count();

                return courseDatas;
            }

            return null;
        }

        /// <summary>
        /// Fills the preview image and offline readiness of active courses, from the service or,
        /// with useLocal, from the first stored value for the CourseId. Inactive courses are left
        /// unchanged. Returns the same array, or null when it is empty. Cancellation is recorded in
        /// App._errorMessage and the loop moves on, while other exceptions reach the caller.
        /// </summary>
        private async Task<CourseData[]> GetValuesForCourses(CourseData[] courses, bool useLocal = false)
        {
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            if (courses.Length > 0)
            {
                foreach (var course in courses)
                {
                    if (course.IsActive)
                    {
                        try
                        {
                            if (!useLocal)
                            {
                                IEnumerable<CourseValue> valueReturn;

                                valueReturn = await _viewModel.GetAllCourseValues(token, course.CourseId);

                                course.PreviewImageUrl = valueReturn?.Where(v => v.Key == "CoursePreviewImageUrl").FirstOrDefault()?.Value;

                                // Offline readiness is true only when IsOfflineMobileReady reads
                                // "true", ignoring case; a missing value (or no values) is false.
                                course.isOfflineReady = (valueReturn?.Where(v => v.Key == "IsOfflineMobileReady").FirstOrDefault()?.Value?.ToLower() == "true" ? true : false);
                            }
                            else
                            {
                                foreach (var item in _viewModel.LocalCourseValues)
                                {
                                    if (item.CourseId == course.CourseId)
                                    {
                                        course.PreviewImageUrl = item.PreviewImgUrl;
                                        // A course with no stored value keeps its current preview
                                        // image and offline flag.
                                        course.isOfflineReady = item.IsOfflineMobileReady;
                                        break;
                                    }
                                }
                            }

                            UpdateCardBasis();
                            continue;
                        }
                        catch (OperationCanceledException ex)
                        {
                            App._errorMessage = ex.Message;
                            continue;
                        }
                        finally
                        {
                            _cts.Dispose();
                        }
                    }

                }

                return courses;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true at the first enrollment whose stored copy, matched by id, has a different
        /// version. Enrollments with no stored copy are skipped here, and CompareEnrollmentCounts
        /// catches additions or removals when the totals differ. Null lists, an empty service list
        /// or an exception give false.
        /// </summary>
        bool CompareEnrollmentVersions(IEnumerable<Enrollment> enrollments, List<MilaTor.Models.LocalEnrollment> localEnrollments)
        {
            try
            {
                if (enrollments != null && localEnrollments != null)
                {
                    if (enrollments.Count() > 0)
                    {
                        foreach (var enrollment in enrollments)
                        {
                            foreach (var localEnroll in localEnrollments)
                            {
                                if (localEnroll.EnrollmentId == enrollment.Id)
                                {
                                    if (localEnroll.Version != enrollment.Version)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return false;
        }
        /// <summary>
        /// Uses the same matching as CompareEnrollmentVersions, but compares the raw
        /// TotalCourseTime values. A changed time for any stored enrollment returns true.
        /// </summary>
        bool CompareEnrollmentTotalCourseTime(IEnumerable<Enrollment> enrollments, List<MilaTor.Models.LocalEnrollment> localEnrollments)
        {
            try
            {
                if (enrollments != null && localEnrollments != null)
                {
                    if (enrollments.Count() > 0)
                    {
                        foreach (var enrollment in enrollments)
                        {
                            foreach (var localEnroll in localEnrollments)
                            {
                                if (localEnroll.EnrollmentId == enrollment.Id)
                                {
                                    if(localEnroll.TotalCourseTime != enrollment.TotalCourseTime)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return false;
        }
        /// <summary>
        /// Returns true only when both lists exist and their sizes differ, for example 5 from the
        /// service and 4 stored. Equal sizes give false even when the ids differ.
        /// </summary>
        bool CompareEnrollmentCounts(IEnumerable<Enrollment> enrollment, List<MilaTor.Models.LocalEnrollment> localEnrollments)
        {
            try
            {
                if (enrollment != null && localEnrollments != null)
                {
                    if (enrollment.Count() != localEnrollments.Count())
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return false;
        }

        #endregion Offline Mode

        #region Fetch Data
        /// <summary>
        /// Each helper puts a new source in _cts, awaits the view model, and disposes the source
        /// once the await completes.
        /// </summary>
        async Task<IEnumerable<Course>> GetCoursesFromService()
        {
            using (_cts = new CancellationTokenSource())
            {
                return await _viewModel.GetAllCourses(_cts.Token);
            }
        }
        async Task<IEnumerable<Enrollment>> GetEnrollmentsFromService()
        {
            using (_cts = new CancellationTokenSource())
            {
                return await _viewModel.GetEnrollmentsAsync(_cts.Token);
            }
        }
        /// <summary>
        /// This loads local enrollments and course values for the user and reloads expiry flags. An
        /// enrollment with no stored course data is left out, so with none stored OnAppearing
        /// fetches from the service.
        /// </summary>
        async Task GetDataFromLocalDB()
        {
            try
            {
                // Without a user nothing is loaded and LocalCourseData stays as it was. On a first
                // load that value is null, which OnAppearing reads as no local data.
                if (User != null)
                {
                    _viewModel.LocalEnrollments = await App.Database.GetEnrollmentsForStudentAsync(User.Id);
                    _viewModel.LocalCourseValues = await App.Database.GetLocalCourseValuesAsync();
                    LocalCourseData = new List<LocalCourseData>();
                    if ((_viewModel.LocalEnrollments.Count() > 0))
                    {
                        foreach (var enrollment in _viewModel.LocalEnrollments)
                        {
                            MilaTor.Models.LocalCourseData item = new LocalCourseData();
                            item = await App.Database.GetCourseDataByEnrollmentId(enrollment.EnrollmentId);
                            if (item != null)
                                LocalCourseData.Add(item);
                        }
                    }

                    // Expiry is recomputed from the stored Expiration with the same rule as for
                    // service data, so a row stored as active can load as expired.
                    foreach (var item in LocalCourseData)
                    {
                        var expDate = item.Expiration;

                        if (DateTime.Now.CompareTo(expDate) >= 1)
                            item.IsActive = false;
                        else
                            item.IsActive = true;
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Converts the loaded rows into CourseData, skipping null rows. With no rows it returns
        /// null, not an empty array, and OnAppearing reads that as a reason to fetch from the
        /// service.
        /// </summary>
        CourseData[] BuildLocalCourseDataArray()
        {
            List<CourseData> tmpCourseDataList = new List<CourseData>();
            CourseData[] courseData = null;
            if (LocalCourseData != null && (LocalCourseData.Count() > 0))
            {
                foreach (var item in LocalCourseData)
                {
                    if (item != null)
                    {
                        var data = new CourseData(item);
                        tmpCourseDataList.Add(data);
                    }
                }

                courseData = tmpCourseDataList.ToArray();
            }

            return courseData;
        }
        #endregion Fetch Data

        /// <summary>
        /// Counts the device as connected when Plugin.Connectivity lists a WiFi or cellular link,
        /// or when Xamarin.Essentials reports internet access. A WiFi link alone is enough, even
        /// without internet.
        /// </summary>
        bool ConnectionCheck()
        {
            bool isConnected = false;
            var connections = CrossConnectivity.Current.ConnectionTypes;
            if (connections.Contains(ConnectionType.WiFi) || connections.Contains(ConnectionType.Cellular) || Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                isConnected = true;
            }

            return isConnected;
        }
    }
}
