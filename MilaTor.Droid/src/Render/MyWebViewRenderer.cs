using Android.Content;
using Android.Webkit;
using MilaTor.Droid.Render;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(MyWebViewRenderer))]
namespace MilaTor.Droid.Render
{
    public class MyWebViewRenderer : WebViewRenderer
    {
        public MyWebViewRenderer(Context context) : base(context)
        {
        }

        public override bool DispatchTouchEvent(Android.Views.MotionEvent e)
        {
            Parent?.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

#if DEBUG
            // Web content can be inspected by an attached debugger only in debug builds.
            WebView.SetWebContentsDebuggingEnabled(true);
#endif

            if (Control != null)
            {
                // use this to allow fit width
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.DisplayZoomControls = false;
                Control.Settings.LoadWithOverviewMode = true;
                Control.Settings.UseWideViewPort = true;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                Control.Settings.AllowFileAccessFromFileURLs = false;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.AllowFileAccess = true;
                Control.Settings.DomStorageEnabled = true;
                Control.Settings.BlockNetworkLoads = false;
                Control.Settings.BlockNetworkImage = false;
                Control.Settings.SetSupportMultipleWindows(true);
                Control.Settings.MixedContentMode = MixedContentHandling.NeverAllow;

                Control.LayoutParameters = new Android.Widget.RelativeLayout.LayoutParams(
                    Android.Widget.RelativeLayout.LayoutParams.MatchParent,
                    Android.Widget.RelativeLayout.LayoutParams.MatchParent);

                Control.SetWebChromeClient(new CustomWebChromeClient(this));

                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);

                if (e.OldElement == null)
                {
                    Control.SetWebViewClient(new MyFormsWebViewClient(this));
                }
            }
        }

        internal class MyFormsWebViewClient : FormsWebViewClient
        {
            MyWebViewRenderer _renderer;

            public MyFormsWebViewClient(MyWebViewRenderer renderer) : base(renderer)
            {
                _renderer = renderer;
            }

            public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
            {
                handler.Cancel();
            }

            public override async void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
            }

            public override void OnLoadResource(WebView view, string url)
            {
                base.OnLoadResource(view, url);
            }
        }

        internal class CustomWebChromeClient : WebChromeClient
        {
            MyWebViewRenderer _renderer;

            public CustomWebChromeClient(MyWebViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg)
            {
                var newWebView = new WebView(view.Context);

                view.AddView(newWebView);
                newWebView.SetWebViewClient(new TemporaryWebViewClient(_renderer));

                var transport = (WebView.WebViewTransport)resultMsg.Obj;
                transport.WebView = newWebView;
                resultMsg.SendToTarget();
                return true;
            }
        }

        public class TemporaryWebViewClient : WebViewClient
        {
            MyWebViewRenderer _baseWebView;

            public TemporaryWebViewClient(MyWebViewRenderer baseWebView)
            {
                _baseWebView = baseWebView;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                _baseWebView.LoadUrl(request.Url.ToString());
                return true;
            }
        }

    }
}
