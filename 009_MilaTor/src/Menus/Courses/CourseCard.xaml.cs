using Common.Domain.Models;
using MilaTor.Helpers;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus.Courses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseCard : ContentView
    {
        public CourseCard()
        {
            // Builds the XAML tree, so the named labels, images and buttons are null until this
            // has run.
            InitializeComponent();
        }

        /// <summary>
        /// Both the course image and the play overlay tap into this handler.
        /// </summary>
        public void CourseImageButton(Object sender, EventArgs args)
        {
        }

        public void CourseInfoButton(Object sender, EventArgs args)
        { }

        public void DownloadButtonClicked(Object sender, EventArgs args)
        {
        }

        /// <summary>
        /// The XAML wires this by name through Clicked, so renaming it breaks the XAML compile.
        /// Being async void, an exception from OpenAsync goes to the UI thread uncaught.
        /// </summary>
        async void LaunchCourseButton(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(new Uri("https://www.xamarin.com"));
        }

        public string Time { get; set; }
        public string Title { get; set; }
        public string CompletedDate { get; set; }
        public string CompletedScore { get; set; }
        public string Expires { get; set; }
        public string RequiredScore { get; set; }
        public string Start { get; set; }
        public string PlayButtonImage { get; set; }
        public string InfoButtonImage { get; set; }
        public string DownloadButtonImage { get; set; }
        public string LaunchCourseText { get; set; }
    }
}
