using Android.OS;
using Android.Webkit;

namespace MilaTor.Droid.Activities
{
    /// <summary>
    /// Chrome client of the offline player's web view. A page that opens a new window gets a
    /// throw-away web view whose TemporaryWebViewClient shows the link in a new WebViewActivity
    /// (as a document, isCourse=false), the way MyWebViewRenderer's CustomWebChromeClient does for
    /// the Forms web views.
    /// </summary>
    public class LaunchWebChromeClient : WebChromeClient
    {
        public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            var newWebView = new WebView(view.Context);

            view.AddView(newWebView);
            newWebView.SetWebViewClient(new TemporaryWebViewClient());

            var transport = (WebView.WebViewTransport)resultMsg.Obj;
            transport.WebView = newWebView;
            resultMsg.SendToTarget();
            return true;
        }
    }
}
