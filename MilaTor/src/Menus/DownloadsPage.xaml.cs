/*
 * Shows the courses stored on the device as a list of buttons, opens a manage page for one, or
 * lets the user select several and remove them. The constructor puts a title card with a kebab
 * button, an action card and a text button at the top of the layout, and `OnAppearing` then fills
 * `ContentLayout` with one `DownloadsButton` per stored course. The card button turns on
 * management mode, in which taps add or remove buttons in `selectedDownloads`. The text button
 * ends the mode and deletes the selected entries. `CompleteManagement` uses `_engineApiService`,
 * which is only created in `OnAppearing` or `GetCourseInfo`, so one of those must run first.
 */
using MilaTor.Menus.Common;
using MilaTor.Models;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadsPage : ExtendedContentPage
    {
        private System.Threading.CancellationTokenSource _cts;
        /// <summary>
        /// While true, tapping a course button toggles its selection instead of opening the manage
        /// page.
        /// </summary>
        private bool isManageDownloads = false;
        /// <summary>
        /// Re-entry guard for `DownloadButtonClicked`, so that a second tap during an awaited
        /// navigation is ignored.
        /// </summary>
        private bool isRunning = false;
        private CardButtonTitleView cardTitleView;
        private List<DownloadsButton> downloadsButtons;
        private List<DownloadsButton> selectedDownloads;
        private View notificationCard;
        private EngineApiService _engineApiService;

        private CourseViewModel _viewModel { get; set; }

        private IEnumerable<Course> Courses { get; set; }
        private List<CourseItem> CourseItems { get; set; }

        private List<LocalCourseData> localCourseDatas { get; set; }
        private List<CourseItem> localCourseItems { get; set; }
        private List<LocalEnrollment> localEnrollments { get; set; }

        private AuthUser User { get; set; }

        public DownloadsPage(AuthUser _user)
        {
            downloadsButtons = new List<DownloadsButton>();
            selectedDownloads = new List<DownloadsButton>();

            // A null user leaves `User` unset, and the later `User.Id` reads in `OnAppearing` and
            // `CompleteManagement` depend on it being set.
            if(_user != null)
            {
                User = _user;
            }

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Bind to CoursesViewModel.
            BindingContext = _viewModel = new CourseViewModel(User);

            // Update UI based on the Viewmodel's defaults.
            View[] subviews = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();
            cardTitleView = CardButtonMenuTitleView(Title, "Remove", "Remove Download(s)");
            cardTitleView.kebobButton.Clicked += KebobButtonClicked;
            cardTitleView.textButton.Clicked += CompleteManagement;
            cardTitleView.cardButton.Clicked += StartManagement;
            PageLayout.Children.Add(cardTitleView.view);

            // Restores the original children below the title card, so [A, B] becomes [title card,
            // A, B].
            for (int i = 0; i < subviews.Length; i++)
            {
                PageLayout.Children.Add(subviews[i]);
            }
        }

        /**
         * Load the courses saved to this device and add a button for each
         * of them to the content layout.
         */
        protected async override void OnAppearing()
        {
            // Get the course list as soon as the page appears so there is no interruptions with the user
            //      once they have made the initial choice to getCourses.

            try
            {
                localCourseDatas = await App.Database.GetCourseDataAsync();
                localCourseItems = await App.Database.GetAllCourseItems();
                localEnrollments = await App.Database.GetEnrollmentsForStudentAsync(User.Id);

                if(_engineApiService == null)
                {
                    _engineApiService = new EngineApiService();
                }

                // Starts hidden so that an empty result leaves no kebab button; the loop below
                // shows it again once any item exists.
                CourseItems = null;
                CourseItems = await _engineApiService.GetDownloadsFromStorage(User.Id);
                cardTitleView.kebobButton.IsEnabled = false;
                cardTitleView.kebobButton.IsVisible = false;
                cardTitleView.cardGroup.IsVisible = false;
                // With no stored items, `ContentLayout` and the `lblDownloads` label are left as
                // the XAML defined them.
                if (CourseItems.Count() > 0)
                {
                    ContentLayout.Children.Clear();

                    foreach (CourseItem item in CourseItems)
                    {
                        if (lblDownloads.IsVisible)
                        {
                            lblDownloads.IsVisible = false;
                        }

                        cardTitleView.kebobButton.IsEnabled = true;
                        cardTitleView.kebobButton.IsVisible = true;

                        DownloadsButton newbutton = new DownloadsButton();
                        newbutton.SetProperties(item.Title);
                        // Passes this page so the button can call back into
                        // `DownloadButtonClicked` with its own course item.
                        newbutton.SetData(this, item);

                        ContentLayout.Children.Add(newbutton);
                        downloadsButtons.Add(newbutton);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading, including from the database or the service, is caught
                // here, so the page stays open with whatever was added before the exception.
                System.Console.WriteLine("\tERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the service on first use, then returns the course details the service fetches
        /// for the given id.
        /// </summary>
        public async Task<CourseItem> GetCourseInfo(string courseId)
        {
            if (_engineApiService == null)
            {
                _engineApiService = new EngineApiService();
            }
            return await _engineApiService.GetCourseInfo(courseId);
        }

        /*
         * Selects or deselects the course while managing downloads,
         * otherwise opens the manage download page for the course.
         */
        public async void DownloadButtonClicked(DownloadsButton sender, CourseItem item)
        {
            if (isRunning)
            {
                return;
            }
            isRunning = true;

            // In management mode a tap only flips membership in `selectedDownloads`; nothing is
            // removed until `CompleteManagement` runs.
            if (isManageDownloads)
            {
                // Manage downloads (Uncheck, check, select for deletion)
                if (selectedDownloads.Contains(sender))
                {

                    selectedDownloads.Remove(sender);
                    isRunning = false;
                }
                else
                {
                    selectedDownloads.Add(sender);
                    isRunning = false;
                }
            }
            else
            {
                // Launch manage download page to ask for user confirmation.
                EngineApiService service = new EngineApiService();

                // The flag is only cleared after the push completes, so taps during the transition
                // are ignored.
                await Navigation.PushAsync(new DownloadManagePage(item, User, Courses, service));
                isRunning = false;
            }
        }

        /// <summary>
        /// Enables every course button at full opacity and makes it selectable, then swaps the
        /// action card for the text button that finishes management.
        /// </summary>
        public void StartManagement(object sender, EventArgs e)
        {
            isManageDownloads = true;
            for (int i = 0; i < downloadsButtons.Count; i++)
            {
                downloadsButtons[i].IsEnabled = true;
                downloadsButtons[i].Opacity = 1.0;
                downloadsButtons[i].ToggleSelectable(true);
            }
            cardTitleView.cardGroup.IsVisible = false;
            cardTitleView.textButton.IsVisible = true;
        }

        public void CompleteManagement(object sender, EventArgs e)
        {
            string path = Path.Combine(FileSystem.AppDataDirectory, "Courses");
            Directory.EnumerateDirectories(path);

            isManageDownloads = false;

            // Each selected button is removed both from the tracked list and from the visible
            // layout before its course data is handled.
            for (int i = 0; i < selectedDownloads.Count; i++)
            {
                downloadsButtons.Remove(selectedDownloads[i]);
                ContentLayout.Children.Remove(selectedDownloads[i]);

                string itemCourseId = selectedDownloads[i]._courseItem.CourseId;

                // The course folder is deleted recursively only when the enrollment removal
                // returns false; a true result leaves the folder on disk.
                if (!_engineApiService.RemoveEnrollmentFromCourseUserList(itemCourseId, User.Id))
                {
                    string pathToRemove = Path.Combine(FileSystem.AppDataDirectory, "Courses/" + itemCourseId);
                    DirectoryInfo dir = new DirectoryInfo(pathToRemove);
                    dir.Delete(true);
                }
            }
            // Cleared after the loop, so the next management session starts with no selection.
            selectedDownloads.Clear();

            for (int i = 0; i < downloadsButtons.Count; i++)
            {
                downloadsButtons[i].ToggleSelectable(false);
            }
            cardTitleView.textButton.IsVisible = false;
            cardTitleView.kebobButton.IsVisible = true;
        }

        /// <summary>
        /// Replaces the kebab button with the action card; `HideCard` does the reverse.
        /// </summary>
        public void KebobButtonClicked(object sender, EventArgs e)
        {
            cardTitleView.kebobButton.IsVisible = false;
            cardTitleView.cardGroup.IsVisible = true;
        }

        public void HideCard()
        {
            cardTitleView.cardGroup.IsVisible = false;
            cardTitleView.kebobButton.IsVisible = true;
        }

        /// <summary>
        /// Hides the text button and shows the kebab button again without touching the selection.
        /// </summary>
        public void TextButtonClicked(object sender, EventArgs e)
        {
            cardTitleView.textButton.IsVisible = false;
            cardTitleView.kebobButton.IsVisible = true;
        }

        public void CardButtonClicked(object sender, EventArgs e)
        {
            cardTitleView.cardGroup.IsVisible = false;
            cardTitleView.textButton.IsVisible = true;
        }

        /// <summary>
        /// Removes the notification card, if one was placed, and then leaves this page.
        /// </summary>
        public async void DismissButtonClicked(object sender, EventArgs e)
        {
            ContentLayout.Children.Remove(notificationCard);
            notificationCard = null;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Both branches return true, so the platform's own back handling never runs; a pop happens
        /// only when another page lies below this one.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Go back when this page is not the root page
            if (Navigation.NavigationStack.Count > 1)
            {
                Navigation.PopAsync();
                // Returning true stops the platform from popping a second page.
                return true;
            }

            return true;
        }
    }
}
