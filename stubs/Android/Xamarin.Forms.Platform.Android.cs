// Stand-in for the parts of Xamarin.Forms.Platform.Android that MilaTor.Droid derives from or uses:
// FormsAppCompatActivity (LoadApplication shows the app through HeadlessPlatform), the renderer
// bases, WebViewRenderer with FormsWebViewClient (the Forms WebView's source is loaded into an
// Android.Webkit.WebView, whose navigations come back as the Forms Navigating/Navigated events),
// ElementChangedEventArgs and ExportRendererAttribute.
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AWebView = global::Android.Webkit.WebView;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private Application _application;
        private bool _resumed;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            HeadlessPlatform.Attach(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            _application?.SendStart();
        }

        /// <summary>Covered by another activity: the pages on screen disappear (Android-specific setting, on by default).</summary>
        protected override void OnPause()
        {
            base.OnPause();
            if (_application != null && PlatformConfiguration.AndroidSpecific.AppCompat.Application.GetSendDisappearingEventOnPause(_application))
            {
                HeadlessPlatform.SendDisappearing();
            }
        }

        /// <summary>Back on top: the pages on screen appear again (Android-specific setting, on by default).</summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!_resumed)
            {
                _resumed = true;
                return;
            }
            if (_application != null && PlatformConfiguration.AndroidSpecific.AppCompat.Application.GetSendAppearingEventOnResume(_application))
            {
                HeadlessPlatform.SendAppearing();
            }
        }

        public override void OnBackPressed()
        {
            if (HeadlessPlatform.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            TElement oldElement = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                var webView = new AWebView(Context);
                webView.SetWebViewClient(new FormsWebViewClient(this));
                webView.SetWebChromeClient(new global::Android.Webkit.WebChromeClient());
                SetNativeControl(webView);
            }
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            if (e.NewElement != null)
            {
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
                Load();
            }
        }

        /// <summary>Loads the URL unless a Navigating handler cancels it.</summary>
        public virtual void LoadUrl(string url)
        {
            if (!SendNavigatingCanceled(url))
            {
                Control.LoadUrl(url);
            }
        }

        public void LoadHtml(string html, string baseUrl)
        {
            Control.LoadDataWithBaseURL(baseUrl ?? "file:///android_asset/", html, "text/html", "UTF-8", null);
        }

        internal bool SendNavigatingCanceled(string url)
        {
            if (Element == null)
            {
                return true;
            }
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)Element).SendNavigating(args);
            return args.Cancel;
        }

        internal void SendNavigated(string url)
        {
            ((IWebViewController)Element)?.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
        }

        private void Load()
        {
            Element.Source?.Load(this);
        }

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Load();
            }
        }
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        private readonly WebViewRenderer _renderer;

        public FormsWebViewClient(WebViewRenderer renderer)
        {
            _renderer = renderer;
        }

        public override bool ShouldOverrideUrlLoading(AWebView view, global::Android.Webkit.IWebResourceRequest request)
        {
            return _renderer.SendNavigatingCanceled(request.Url.ToString());
        }

        public override void OnPageFinished(AWebView view, string url)
        {
            base.OnPageFinished(view, url);
            _renderer.SendNavigated(url);
        }
    }
}
