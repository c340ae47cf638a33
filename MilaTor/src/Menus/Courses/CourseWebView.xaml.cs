/*
 * Hosts a course in a full-screen web view and leaves the page when the course ends. Both
 * constructors subscribe the same four web view events. Finished loading or navigation hides the
 * busy indicator, while a course exit, or any navigation after the first, pops the page once,
 * guarded by isExiting. PDF links open on a separate page, and the orientation stays locked while
 * this page shows.
 */
using MilaTor.Menus.Common;
using MilaTor.Models;
using MilaTor.Scripts;
using System;
using TrainingSystem.Domain.Services.Training;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus.Courses {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseWebView : ExtendedContentPage
    {

        public static CourseItem selectedItem;
        private bool IsCourseActive { get; set; }
        private bool IsNavigating { get; set; }

        private bool isExiting;

        public string Filename { get; set; }
        public string LocalPath { get; set; }

        public string DocumentsPath { get; set; }

        private CoursePDFWebView coursePdfWebView;

        public CourseWebView(string url)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            WebView.Source = url;
            WebView.Url = url;
            WebView.LoadingFinished += WebViewLoaded;
            WebView.CourseExited += WebViewFinished;
            WebView.StartingNavigation += OnNavigation;
            WebView.FinishedNavigation += OnNavigated;
        }
        /// <summary>
        /// Unlike the url constructor, this one does not set Source; it gives the path and course
        /// item to the web view.
        /// </summary>
        public CourseWebView(string path,CourseItem item)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            WebView.Url = path;
            WebView.CourseItem = item;
            WebView.LoadingFinished += WebViewLoaded;
            WebView.CourseExited += WebViewFinished;
            WebView.StartingNavigation += OnNavigation;
            WebView.FinishedNavigation += OnNavigated;
        }

        private void WebViewLoaded(object sender, EventArgs e) {
            IsBusy = false;
            IndicatorWebView.IsRunning = false;
            IndicatorWebView.IsVisible = false;
        }

        private void WebViewFinished(object sender, EventArgs e) {
            // Setting isExiting stops a later exit or navigation event from popping a second page.
            if (!isExiting) {
                Navigation.PopAsync();
                isExiting = true;
            }
        }

        public void OpenPdfView(string url)
        {
            // Only one PDF page opens from here until OnAppearing clears the reference when this
            // page shows again.
            if (coursePdfWebView == null) {
                coursePdfWebView = new CoursePDFWebView(url);
                Navigation.PushAsync(coursePdfWebView);
            }
        }
        #region Navigation Events

        private void OnNavigation(object sender, WebNavigatingEventArgs e)
        {
            // This is a substring match, so a URL containing .pdf anywhere is sent to the PDF
            // page, not only one ending with it.
            if(e.Url.Contains(".pdf"))
            {
                e.Cancel = true;
                Navigation.PushAsync(new CoursePDFWebView(e.Url));
            }
        }
        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // IsCourseActive turns true only after the first finished navigation, so the initial
            // load stays on this page and a later navigation pops it.
            if (IsCourseActive && !isExiting) {
                Navigation.PopAsync();
                isExiting = true;
            }
            IsBusy = false;
            IndicatorWebView.IsRunning = false;
            IndicatorWebView.IsVisible = false;
            IsCourseActive = true;
        }

        #endregion
        #region Overrides

        protected override void OnAppearing()
        {
            // check orientation when opening course, and course pdf
            if (Height > Width) {
                // If height and width are equal, the else branch locks landscape.
                App.OrientationListener.LockPortrait();
            } else {
                App.OrientationListener.LockLandscape();
            }

            if (coursePdfWebView != null) { // if user is opening the course after closing course pdf which is on a different page
                coursePdfWebView = null; // resest page so that the course pdf will be opened from the course, not any earlier views
            }
            
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            App.OrientationListener.UnlockOrientation();
            App.courseUpdateFlag = true;

            base.OnDisappearing();
        }
        #endregion

        protected override void OnFileDownloaded(object sender, DownloadEventArgs e) {
            if(e.FileSaved) {
                Console.WriteLine("File Downloaded");
                UnzipTest();
            } else {
                DisplayAlert("Mobile App","Error while saving the file","Close");
            }
        }

        /// <summary>
        /// Because this is async void, OnFileDownloaded does not wait for it or see its exceptions;
        /// a null or empty result counts as failure.
        /// </summary>
        private async void UnzipTest() {
            var content = await UnzipCourseManager.UnzipCourse("201_0.zip");
            Console.WriteLine(content);
            if(!string.IsNullOrEmpty(content)) {
                var path= UnzipCourseManager.OpenCourse("201_0");
                WebView.Source = path;
                // The existence check is only logged and does not affect what loads.
                Console.WriteLine("Can the app see the file? " + System.IO.File.Exists(path));
                Console.WriteLine("Opening Course In Webview: " + path);
            } else {
                await DisplayAlert("Mobile App","Failed to Unzip File","Close");
            }
        }
    }
}
