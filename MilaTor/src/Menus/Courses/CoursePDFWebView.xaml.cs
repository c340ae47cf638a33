using MilaTor.Scripts;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus.Courses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoursePDFWebView : ExtendedContentPage
    {
        /// <summary>
        /// Constructor waits for URL to be sent in as a string
        /// </summary>
        /// <param name="pdfURL">location of PDF</param>
        public CoursePDFWebView(string pdfURL)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Android cant deal with absolute URLs
            // The PDFjs library would have to be rewritten to deal with scrapes at the end of the URL link.
            // So we take the URL passed to us and encode it.
            if (Device.RuntimePlatform == "Android")
            {
                // The PDF address goes through the bundled pdf.js viewer as a query parameter, so
                // it must be URL-encoded or its own query characters would split the viewer's
                // query.
                WebView.Source = string.Format("file:///android_asset/pdfjs/web/viewer.html?file={0}", WebUtility.UrlEncode(pdfURL));
            }
            else
            {
                WebView.Source = pdfURL;
            }
            Console.WriteLine("Loading URL: " + WebView.Source);
        }

        protected override void OnAppearing()
        {
            // The orientation is locked to whatever it is on arrival; equal height and width lock
            // landscape.
            if (Height > Width)
            {
                App.OrientationListener.LockPortrait();
            }
            else
            {
                App.OrientationListener.LockLandscape();
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Releases the lock taken in OnAppearing so other pages can rotate again.
            App.OrientationListener.UnlockOrientation();
            base.OnDisappearing();
        }

        /// <summary>
        /// Turn off the activity indicator when navigation completes
        /// Activity indicator used to indicate loading.
        /// </summary>
        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Navigated also fires on a failed load, so the indicator stops either way.
            IndicatorWebView.IsRunning = false;
            IndicatorWebView.IsVisible = false;
        }

        /// <summary>
        /// Support Android Back Button. 
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            // Returning true stops the platform from popping the page a second time.
            return true;
        }

        /// <summary>
        /// iOS Back button in top left corner tapped
        /// </summary>
        private void BackButtonClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
