using System;
using MilaTor.Models;
using Xamarin.Forms;

namespace MilaTor.Scripts.CustomRenderer
{
    /// <summary>
    /// The course player's web view. Setting Url loads it; CourseItem is the offline course it
    /// shows, if any. The events are for a platform renderer that follows the course player:
    /// loading done, course exited, and its own navigation start and end.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(CustomWebView), default(string),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue is string url && !string.IsNullOrEmpty(url))
                        ((CustomWebView)bindable).Source = url;
                });

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public CourseItem CourseItem { get; set; }

        public event EventHandler LoadingFinished;
        public event EventHandler CourseExited;
        public event EventHandler<WebNavigatingEventArgs> StartingNavigation;
        public event EventHandler<WebNavigatedEventArgs> FinishedNavigation;
    }
}
