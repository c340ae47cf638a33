/*
 * Shows a logout page with a title view placed above its XAML content, and sends the user back to
 * a fresh login page when logout is pressed.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaTor.Scripts;

namespace MilaTor.Menus {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LogoutPage : ExtendedContentPage {
		public LogoutPage () {
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar(this, false);

			// Copied to an array before clearing so the title can be inserted first and the
			// original children re-added below it in order.
			View[] layoutChildren = PageLayout.Children.ToArray();
			PageLayout.Children.Clear();

			PageLayout.Children.Add(SimpleMenuTitleView(this.Title));

			for(int i = 0; i < layoutChildren.Length; i++) {
				PageLayout.Children.Add(layoutChildren[i]);
			}
		}

		#region Events
		private void LogoutButton(object sender, EventArgs e) {
			// Replacing MainPage drops the whole current navigation stack.
			Application.Current.MainPage = new NavigationPage(new LoginPage());
		}
		#endregion Events
	}
}
