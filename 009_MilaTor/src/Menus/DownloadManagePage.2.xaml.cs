using MilaTor.Scripts;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadManagePage : ExtendedContentPage
    {
        /// <summary>
        /// Builds the page from the compiled XAML, whose launch button starts disabled, so the
        /// handler never runs until something enables it.
        /// </summary>
        public DownloadManagePage(){
            InitializeComponent();
        }

        /// <summary>
        /// Opens a fixed address in the device's external browser, not any downloaded course
        /// content.
        /// </summary>
        void LaunchCourseButton(object sender, EventArgs args){
            Launcher.OpenAsync(new Uri("http://www.trainingportal.example"));
        }
    }
}
