using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using MilaTor.Models;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;

namespace MilaTor.Droid.Activities
{
    [Activity(Label = "WebViewActivity")]
    public class WebViewActivity : BaseActivity
    {
        public OfflineWebViewModel ViewModel { get; set; }
        private WebView web_view;
        private Button backButton;
        public static CourseItem _courseItem;
        private string originalUrl;

        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.activity_webview;
            }
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            RequestedOrientation = Xamarin.Forms.Application.Current.MainPage.Height > Xamarin.Forms.Application.Current.MainPage.Width ?
                    ScreenOrientation.Portrait : ScreenOrientation.Landscape;
            try
            {
#if DEBUG
                // The player's web content can be inspected by an attached debugger only in debug builds.
                WebView.SetWebContentsDebuggingEnabled(true);
#endif
                base.OnCreate(savedInstanceState);
                var stringUrl = Intent.GetStringExtra("data");
                var isCourse = Intent.GetBooleanExtra("isCourse", true);
                
                backButton = FindViewById<Android.Widget.Button>(Resource.Id.BackButton);
                web_view = FindViewById<WebView>(Resource.Id.web_view);

                web_view.Settings.AllowFileAccessFromFileURLs = true;
                web_view.Settings.JavaScriptEnabled = true;
                web_view.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                web_view.Settings.DomStorageEnabled = true;

                web_view.Settings.SetSupportMultipleWindows(true);

                web_view.SetWebViewClient(new LaunchWebViewClient(this));
                web_view.SetWebChromeClient(new LaunchWebChromeClient());

                if (!isCourse)
                {
                    backButton.Click += (object sender, System.EventArgs e) =>
                    {
                        OnBackPressed();
                    };
                    backButton.Visibility = Android.Views.ViewStates.Visible;
                    var pdfFile = $"file:///android_asset/pdfjs/web/viewer.html?file={System.Net.WebUtility.UrlEncode(stringUrl)}";
                    web_view.LoadUrl(pdfFile);
                }
                else
                {
                    _courseItem = JsonConvert.DeserializeObject<CourseItem>(stringUrl);
                    if (_courseItem != null)
                    {
                        OfflineFileService.UpdatePlayerConfigurationFileOnDevice(_courseItem);
                    }
                    backButton.Visibility = Android.Views.ViewStates.Gone;
                    var url = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Player/modern.html");
                    url += "?configuration=&playerConfUrl=configuration.js";

                    originalUrl = "file://" + url;
                    web_view.LoadUrl(originalUrl);
                }
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine(exception.Message ?? "");
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
        public static string GetCurrentRegistrationId()
        {
            return _courseItem.EngineRegistrationId;
        }
        public override void OnBackPressed()
        {
            this.Finish();
        }
    }
    public class LaunchWebViewClient : WebViewClient
    {
        #region Properties
        private WebViewActivity _activity { get; set; }
        #endregion
        #region Constructors
        public LaunchWebViewClient(WebViewActivity activity)
        {
            this._activity = activity;
        }
        #endregion
        //When launching offline content this method will get the data from the playerconfiguration and the result for the player
        public override void OnPageFinished(WebView view, string url)
        {
            try
            {
                base.OnPageFinished(view, url);
                if (url.Contains("offline-results.html"))
                {
                    view.EvaluateJavascript("localStorage.configurationJs;", new PlayerConfigurationJavascriptResult());
                    if (_activity != null)
                    {
                        view.EvaluateJavascript("localStorage.runtimeXml;", new RuntimeXmlJavascriptResult(_activity));
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message ?? "");
            }
        }
    }

    public class PlayerConfigurationJavascriptResult : Java.Lang.Object, IValueCallback
    {
        public string Result;
        public async void OnReceiveValue(Java.Lang.Object result)
        {
            var playerConfiguration = WebViewActivity._courseItem;
            playerConfiguration.PlayerConfiguration = System.Text.RegularExpressions.Regex.Unescape(((Java.Lang.String)result).ToString());
            var unescaped = playerConfiguration.PlayerConfiguration.Trim('"');
            playerConfiguration.PlayerConfiguration = unescaped;

            if (playerConfiguration != null)
            {
                await App.Database.SaveCourseItemAsync(playerConfiguration);
                OfflineFileService.UpdatePlayerConfigurationFileOnDevice(playerConfiguration);
            }
        }
    }

    public class RuntimeXmlJavascriptResult : Java.Lang.Object, IValueCallback
    {
        public string Result;
        #region Fields
        private Scripts.EngineApiService _engineApiService;
        #endregion
        #region Properties
        private WebViewActivity _activity { get; set; }
        #endregion
        #region Constructor
        public RuntimeXmlJavascriptResult(WebViewActivity activity)
        {
            _activity = activity;
        }
        #endregion
        public async void OnReceiveValue(Java.Lang.Object result)
        {
            _engineApiService = new Scripts.EngineApiService();
            var selectedItem = WebViewActivity._courseItem;
            selectedItem.RuntimeXml = System.Text.RegularExpressions.Regex.Unescape(((Java.Lang.String)result).ToString());
            var unescaped = selectedItem.RuntimeXml.Trim('"');
            selectedItem.RuntimeXml = unescaped;
            if (selectedItem != null)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (await _engineApiService.PostResultsToEngine(selectedItem.EngineRegistrationId, selectedItem.RuntimeXml))
                    {
                        selectedItem.SentToServer = true;
                        selectedItem.SyncDate = DateTime.Now;
                    }
                    else
                    {
                        // The item may carry SentToServer from an earlier sync; these results are not sent yet.
                        selectedItem.SentToServer = false;
                    }
                }
                else
                {
                    selectedItem.SentToServer = false;
                }
                await App.Database.SaveCourseItemAsync(selectedItem);
            }

            if (_activity != null)
            {
                _activity.Finish();
            }
        }
    }
    public class TemporaryWebViewClient : WebViewClient
    {
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var activity = Android.App.Application.Context;
            var intent = new Intent(activity, typeof(WebViewActivity));
            intent.PutExtra("data", request.Url.ToString());
            intent.PutExtra("isCourse", false);
            intent.AddFlags(ActivityFlags.NewTask);
            activity.StartActivity(intent);
            return true;
        }
    }
}
