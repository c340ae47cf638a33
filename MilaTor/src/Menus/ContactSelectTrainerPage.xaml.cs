/*
 * Shows a list of training coordinators as buttons and opens a message page for the one tapped. On
 * its first appearance the page checks for a usable connection and a reachable server. It then
 * fetches the coordinators, the user's enrollments and the subject's courses through the view
 * model, and turns them into a sorted list of course names and one button per coordinator. Tapping
 * a button finds its coordinator again by the displayed name and pushes ContactSendPage with that
 * coordinator and the course list. Connection and request failures add a notification card whose
 * Dismiss button pops the page.
 */
using MilaTor.Resources;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TrainingSystem.Domain.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactSelectTrainerPage : ExtendedContentPage
    {
        private ContactSelectTrainerViewModel _viewModel;
        private double _height;
        private double _width;
        private double _notyHeight;
        private double _notyWidth;
        private AuthUser User { get; set; }
        /// <summary>
        /// isPageInitalized makes OnAppearing load data only once per page instance; _isRunning
        /// ignores further taps while a navigation is being started.
        /// </summary>
        private bool isSmallDevice, isPageInitalized, _isRunning;
        private View notificationCard;
        private bool _isRefreshing = false;
        /// <summary>
        /// Fetched data is kept for the page's lifetime; null means not fetched yet, which
        /// OnAppearing and GetTrainers test before calling the view model.
        /// </summary>
        private IEnumerable<TrainingCoordinator> _coordinators { get; set; }
        private IEnumerable<Course> _courses { get; set; }
        private IEnumerable<Enrollment> _enrollments { get; set; }
        /// <summary>
        /// Shared between BuildCourseList, which replaces it, and NewMessageButton, which appends
        /// the two fixed topics before passing a copy on.
        /// </summary>
        List<String> courseList { get; set; }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            // Raises the change notification so the RefreshView, whose binding context is this
            // page, can follow the value.
            set { _isRefreshing = value; OnPropertyChanged("IsRefreshing"); }
        }

        private Command _refreshCommand;
        public ICommand RefreshCommand
        {
            // Created on first access and reused afterwards.
            get => _refreshCommand ?? (_refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
        }

        public ContactSelectTrainerPage()
        {
            // Leaves _viewModel, User and the header unset; only the AuthUser constructor assigns
            // the view model that OnAppearing loads from.
            InitializeComponent();
        }
        public ContactSelectTrainerPage(AuthUser user)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            _height = Application.Current.MainPage.Height;
            _width = Application.Current.MainPage.Width;
            // For a page 900 high and 400 wide, the notification size comes out as 200 high and
            // 390 wide.
            _notyHeight = _height / 4.5;
            _notyWidth = _width * 0.975;

            if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height < 900)
            {
                isSmallDevice = true;
            }

            User = user;

            // Add header
            this.BindingContext = _viewModel = new ContactSelectTrainerViewModel(user);
            // The XAML children are copied out, the title view is added first, and the children
            // are put back, so the header always sits above the page's own content.
            var children = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();
            PageLayout.Children.Add(SimpleBackTitleView(this.Title));

            foreach (var view in children)
            {
                PageLayout.Children.Add(view);
            }

            // Points the RefreshView at this page, not the view model, so it binds to IsRefreshing
            // and RefreshCommand here.
            RefreshView.BindingContext = this;
            courseList = new List<String>();
        }

        protected async override void OnAppearing()
        {
            if (!isPageInitalized)
            {
                isPageInitalized = true;

                try
                {
                    var connectionTypes = Plugin.Connectivity.CrossConnectivity.Current.ConnectionTypes;
                    RefreshView.IsRefreshing = true;
                    // Cellular alone is accepted, but WiFi counts only if Essentials also reports
                    // internet access; any other connection type falls through to the
                    // connection-error card.
                    if (connectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular) || (connectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet))
                    {
                        if (await IsServerReachableAndRunning())
                        {
                            // Coordinators are fetched first because every branch below builds
                            // buttons from them.
                            if (_coordinators == null) { await GetTrainers(); }
                            // With no enrollments, buttons are built without fetching courses, so
                            // courseList stays empty and only the two fixed topics are offered
                            // later.
                            if (_enrollments == null)
                            {
                                _enrollments = await _viewModel.GetEnrollmentsByUserAsync();
                                // Courses are fetched only when enrollments exist; the list is
                                // built before the buttons so it is ready when one is tapped.
                                if (_enrollments != null) { if (_courses == null) { _courses = await _viewModel.GetCoursesForSubject(); courseList = BuildCourseList(_courses); BuildTrainerButtons(_coordinators); return; } }
                                else { BuildTrainerButtons(_coordinators); return; }
                            }
                            else { courseList = BuildCourseList(_courses); BuildTrainerButtons(_coordinators); return; }
                        }
                        else
                        {
                            // Any earlier card is removed so cards never stack on the layout.
                            if (notificationCard != null)
                            {
                                PageLayout.Children.Remove(notificationCard);
                            }

                            NotificationCardView card = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError, NotificationMessage.InternetConnection, "Dismiss", DismissNotificationAndPop);
                            notificationCard = card.overlay;
                            PageLayout.Children.Add(notificationCard);
                        }
                    }
                    else
                    {
                        if (notificationCard != null)
                        {
                            PageLayout.Children.Remove(notificationCard);
                        }

                        NotificationCardView card = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError, NotificationMessage.InternetConnection, "Dismiss", DismissNotificationAndPop);
                        notificationCard = card.overlay;
                        PageLayout.Children.Add(notificationCard);
                    }
                }
                catch (Exception ex)
                {
                    var msg = ex.Message;
                    // A failed trainer fetch (null) ends here: the learner is told and the card's
                    // Dismiss leaves the page, so opening it again retries.
                    NotificationCardView card = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.Error, NotificationMessage.RequestError, "Dismiss", DismissNotificationAndPop);
                    notificationCard = card.overlay;
                    PageLayout.Children.Add(notificationCard);
                }
            }
        }

        async Task ExecuteRefreshCommand()
        {
        }

        async Task GetTrainers()
        {
            // The fetch runs only while nothing is cached; a null result leaves the field null, so
            // the next call fetches again.
            if (_coordinators == null)
            {
                _coordinators = await _viewModel.RetrieveTrainers();
            }
        }

        void BuildTrainerButtons(IEnumerable<TrainingCoordinator> coordinators)
        {
            // Clears existing buttons so a rebuild does not duplicate them, and stops the refresh
            // indicator that OnAppearing started.
            ContentLayout.Children.Clear();
            RefreshView.IsRefreshing = false;

            foreach (var coordinator in coordinators)
            {
                var newMessageButton = new DetailedButton();
                newMessageButton.Clicked += NewMessageButton;
                // The button text "First Last" is the only link back to the coordinator;
                // NewMessageButton matches on this exact string.
                newMessageButton.SetProperties(string.Format("{0} {1}", coordinator.FirstName, coordinator.LastName));
                ContentLayout.Children.Add(newMessageButton);
            }
        }

        private List<string> BuildCourseList(IEnumerable<Course> courses)
        {
            // Assigns the field as well as returning it, so callers get the same list instance the
            // page keeps.
            courseList = new List<String>();

            try
            {
                if (courses != null)
                {
                    courses = courses.OrderBy(c => c.Name);
                    foreach (var course in courses)
                    {
                        // Shorten to 45 characters
                        if (course.Name.Length > 45)
                        {
                            // A 60-character name becomes its first 45 characters plus "...", 48
                            // in all; running this again keeps it the same, because the first 45
                            // characters are unchanged. The Course object itself is changed.
                            course.Name = course.Name.Substring(0, 45);
                            course.Name += "...";
                        }

                        courseList.Add(course.Name);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, and the names added so far are still returned.
                Console.WriteLine(e);
            }

            return courseList;
        }

        private async void NewMessageButton(object sender, EventArgs e)
        {
            // Blocks repeated taps from pushing several send pages at once.
            if (_isRunning) { return; } else { _isRunning = true; }

            TrainingCoordinator coordinator = null;
            foreach (var item in _coordinators)
            {
                // The first coordinator whose formatted name equals the button text wins, so two
                // coordinators with the same name both open the first.
                if (string.Format("{0} {1}", item.FirstName, item.LastName) == (sender as DetailedButton).ButtonText.Text) { coordinator = item; break; }
            }

            if (coordinator != null && courseList != null)
            {
                // Contains checks stop the fixed topics from being appended again on later taps,
                // since courseList is kept between them.
                if (!courseList.Contains("Technical Issue")) { courseList.Add("Technical Issue"); }
                if (!courseList.Contains("Other")) { courseList.Add("Other"); }
                await Navigation.PushAsync(new ContactSendPage(User, false, coordinator, courseList.ToArray()));
                _isRunning = false;
            }
            _isRunning = false;
        }

        private void DismissNotificationAndPop(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                PageLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }

            // The card is removed and the field cleared before the page is popped; PopAsync is not
            // awaited.
            Navigation.PopAsync();
        }
    }
}
