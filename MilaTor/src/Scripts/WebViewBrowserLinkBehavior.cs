using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaTor.Scripts
{
    /// <summary>
    /// Sends http and https links tapped in a web view to the device's browser instead of loading
    /// them in the view.
    /// </summary>
    public class WebViewBrowserLinkBehavior : Behavior<WebView>
    {
        protected override void OnAttachedTo(WebView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.Navigating += OnNavigating;
        }

        protected override void OnDetachingFrom(WebView bindable)
        {
            bindable.Navigating -= OnNavigating;
            base.OnDetachingFrom(bindable);
        }

        void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url != null && e.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                Launcher.OpenAsync(new Uri(e.Url));
            }
        }
    }
}
