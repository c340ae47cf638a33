/*
 * Code-behind for a XAML page that can take a title, hides its navigation bar in that case, and
 * pops itself off the navigation stack when its back button handler runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourseVideoPage : ContentPage
    {
        public CourseVideoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With the bar hidden there is no built-in back control, so GoBackButton is the way back.
        /// </summary>
        public CourseVideoPage(string title)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false); // Gets rid of the nav bar, specifically for iPhone
            Title = title;
        }


        // Button clicks functions

        private void GoBackButton(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pop completes.
            Navigation.PopAsync();
        }
    }
}
