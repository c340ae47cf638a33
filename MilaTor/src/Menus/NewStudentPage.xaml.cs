/*
 * Shows a learner guide PDF in a WebView, under a title bar that is inserted above the children
 * defined in XAML. The parameterless constructor loads a bundled PDF at once and sends any http
 * link to the system browser instead of the WebView. On Android the PDF goes through a bundled
 * pdf.js viewer page, and elsewhere it is loaded from a path under a platform base URL. On
 * appearing with internet access, guides are fetched through the view model and the WebView
 * switches to the second guide's URL; without access the bundled PDF is loaded. The back button
 * pops only when another page is below this one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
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
    public partial class NewStudentPage : ExtendedContentPage
    {
        private UserGuidesViewModel _viewModel;

        private GuideInfoReource guide { get; set; }
        private GuideInfoCollectionReource guides { get; set; }
        private AuthUser _user { get; set; }

        public NewStudentPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Children are copied before clearing so the title view can go first and the XAML
            // children can be re-added after it in their original order.
            var formerChildren = PageLayout.Children.ToArray();

            PageLayout.Children.Clear();

            PageLayout.Children.Add(SimpleMenuTitleView(Title));

            for (var i = 0; i < formerChildren.Length; i++)
            {
                PageLayout.Children.Add(formerChildren[i]);
            }

            webView.Navigating += (s, e) =>
            {
                // Only URLs starting with "http" (which includes https) are opened in the system
                // launcher; file URLs pass through, so the local PDF viewer still loads.
                if (e.Url.StartsWith("http"))
                {
                    try
                    {
                        Launcher.OpenAsync(new Uri(e.Url));
                    }
                    catch (Exception ex)
                    {
                        var test = ex.Message;
                    }

                    // Cancelling keeps the WebView on the current document while the link opens
                    // outside the app.
                    e.Cancel = true;
                }
            };

            if (Device.RuntimePlatform == "Android")
            {
                var link = "file:///android_asset/Balance-NewLearnerGuide_V3.pdf";
                // The asset path is URL-encoded so it survives as the value of the viewer page's
                // file query parameter.
                webView.Source = "file:///android_asset/pdfjs/web/viewer.html?file=" + WebUtility.UrlEncode(link);
            }
            else
            {
                // The base location comes from the platform's IBaseUrl service, so the same file
                // name resolves per platform.
                webView.Source = Path.Combine(DependencyService.Get<IBaseUrl>().Get(),
                    "Balance-NewLearnerGuide_V3.pdf");
            }

            BindingContext = _viewModel = new UserGuidesViewModel();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one sets no initial source and no link
        /// handler, so the WebView gets its content only in OnAppearing.
        /// </summary>
        public NewStudentPage(AuthUser user)
        {
            if (user != null) _user = user;

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            var formerChildren = PageLayout.Children.ToArray();

            PageLayout.Children.Clear();

            PageLayout.Children.Add(SimpleMenuTitleView(Title));

            for (var i = 0; i < formerChildren.Length; i++)
            {
                PageLayout.Children.Add(formerChildren[i]);
            }

            BindingContext = _viewModel = new UserGuidesViewModel(_user);
        }

        protected override async void OnAppearing()
        {
            if (guide == null)
            {
                var connectionTypes = CrossConnectivity.Current.ConnectionTypes;

                var networkAccess = Connectivity.NetworkAccess;

                // Only full internet access starts the fetch; any other access state falls back to
                // the bundled PDF.
                if (networkAccess == NetworkAccess.Internet)
                {
                    var task = Task.Run(async () =>
                    {
                        return guides = await _viewModel.GetUserGuides();
                    });

                    await task.ContinueWith(t =>
                    {
                        // guides is the field assigned inside the task, so this checks the fetched
                        // collection; a faulted fetch also counts as completed, and a null result
                        // or one with fewer than two guides skips the update.
                        if (task.IsCompleted && guides != null && guides.Items.Count > 1)
                        {
                            var guidesArr = guides.Items.ToArray();
                            // Uses the second guide in the collection.
                            var url = guidesArr[1].Url;

                            // The continuation can run off the UI thread, so the WebView change is
                            // posted to the main thread.
                            Device.BeginInvokeOnMainThread(() => { webView.Source = url; });
                        }
                    });
                }
                else
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            var link = "file:///android_asset/Balance-NewLearnerGuide_V3.pdf";
                            webView.Source = "file:///android_asset/pdfjs/web/viewer.html?file=" +
                                             WebUtility.UrlEncode(link);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            webView.Source = Path.Combine(
                                DependencyService.Get<IBaseUrl>().Get(),
                                "Balance-NewLearnerGuide_V3.pdf");
                        });
                    }
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // When this page is the only one on the stack, returning true still consumes the back
            // press, so the page is not closed by it.
            if (Navigation.NavigationStack.Count > 1)
            {
                Navigation.PopAsync();
                return true;
            }
            else
            {
                return true;
            }
        }
    }
}
