/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileEditUserPage : ContentPage
    {
        public ProfileEditUserPage()
        {
		// Builds the controls declared in the page's XAML; without it the page shows nothing.
		InitializeComponent();
        }
    }
}
