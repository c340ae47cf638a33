/*
 * A Xamarin.Forms page for one course item; its constructor stores the item in a shared static
 * field and builds a local path to an HTML player.
 */
using System;
using System.IO;
using MilaTor.Models;
using MilaTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus.Courses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseWKWebView : ContentPage
    {
        public static CourseItem _courseItem;
        private WebView web_view;
        public OfflineWebViewModel offlineWebViewModel { get; set; }

        protected override void OnAppearing()
        {
        }

       
        public CourseWKWebView(CourseItem item)
        {
            // A null item keeps whatever course an earlier instance stored, because the field is
            // static.
            if (item != null)
            {
                _courseItem = item;
            }
            InitializeComponent();
            // The query string is appended after Path.Combine, so it is not joined as a path
            // segment.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Player/modern.html") + 
                "?configuration=&playerConfUrl=configuration.js";
        }
    }
}
