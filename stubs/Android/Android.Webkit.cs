// Stand-in for Android.Webkit (and the Android.Net types it hands out) as MilaTor.Droid uses it. Nothing is
// rendered: a load records the URL and then reports the page finished to the WebViewClient, on the
// main thread. For the device to drive a page, the stand-in adds ClickLink (the user follows a
// link), OpenWindow (the page opens a new window) and LocalStorage (what the page's scripts
// stored; EvaluateJavascript answers "localStorage.<key>;" from it, JSON-encoded as Android does).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _value;
        }
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
    }
}

namespace Android.Webkit
{
    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
        NeverAllow = 1,
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        public void Cancel()
        {
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; } = true;
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool BlockNetworkLoads { get; set; }
        public bool BlockNetworkImage { get; set; }
        public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;
        public bool SupportMultipleWindows { get; private set; }

        public void SetSupportMultipleWindows(bool support)
        {
            SupportMultipleWindows = support;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return false;
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            handler.Cancel();
        }

        public virtual void OnLoadResource(WebView view, string url)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            return false;
        }
    }

    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        public WebChromeClient WebChromeClient { get; private set; }

        /// <summary>The URL of the page shown (the base URL for loaded data).</summary>
        public string Url { get; private set; }

        /// <summary>The HTML given by LoadDataWithBaseURL, if that made the current page.</summary>
        public string Data { get; private set; }

        public IDictionary<string, string> LocalStorage { get; } = new Dictionary<string, string>();

        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        public void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            WebChromeClient = client;
        }

        public void LoadUrl(string url)
        {
            Url = url;
            Data = null;
            PageLoaded(url);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl ?? "about:blank";
            Data = data;
            PageLoaded(Url);
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            string result = "null";
            Match key = Regex.Match(script, @"^\s*localStorage\.(\w+)\s*;?\s*$");
            if (key.Success && LocalStorage.TryGetValue(key.Groups[1].Value, out string value) && value != null)
            {
                result = System.Text.Json.JsonSerializer.Serialize(value);
            }
            Looper.MainLooper.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String(result)));
        }

        /// <summary>Device: the user follows a link on the page.</summary>
        public void ClickLink(string url)
        {
            Looper.MainLooper.Post(() =>
            {
                if (WebViewClient != null && WebViewClient.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)))
                {
                    return;
                }
                LoadUrl(url);
            });
        }

        /// <summary>Device: the page opens a new window (window.open, target=_blank).</summary>
        public void OpenWindow(string url)
        {
            Looper.MainLooper.Post(() =>
            {
                if (!Settings.SupportMultipleWindows || WebChromeClient == null)
                {
                    ClickLink(url);
                    return;
                }
                var transport = new WebViewTransport();
                var message = new Message { Obj = transport, Target = m => transport.WebView?.ClickLink(url) };
                WebChromeClient.OnCreateWindow(this, false, true, message);
            });
        }

        private void PageLoaded(string url)
        {
            Looper.MainLooper.Post(() =>
            {
                WebViewClient?.OnLoadResource(this, url);
                WebViewClient?.OnPageFinished(this, url);
            });
        }

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }

        private sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
        {
            public WebResourceRequest(string url)
            {
                Url = Android.Net.Uri.Parse(url);
            }

            public Android.Net.Uri Url { get; }
        }
    }
}
