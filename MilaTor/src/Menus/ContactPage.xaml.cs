using System;
using System.Linq;
using TrainingSystem.Domain.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus {
	/// <summary>
	/// Page to select contact trainer menus
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactPage : MilaTor.Scripts.ExtendedContentPage {
		/// <summary>
		/// Check if button currently running
		/// </summary>
		private bool _isRunning = false;

		/// <summary>
		/// Used trainer and driver
		/// </summary>
		private AuthUser User { get; set; }


		/// <summary>
		/// Standard constructor
		/// </summary>
		public ContactPage() {
			InitializeComponent();
		}


		/// <summary>
		/// Overloaded constructor
		/// </summary>
		/// <param name="_user">Used trainer and driver</param>
		public ContactPage(AuthUser _user) : this() {
			// The native bar is hidden because a title view built from Title is placed above the
			// XAML content instead.
			NavigationPage.SetHasNavigationBar(this, false);

			//Obtain current childrens from StackLayout
			var list = PageLayout.Children.ToArray();

			//Add toolbar to top of the page
			PageLayout.Children.Clear();
			PageLayout.Children.Add(SimpleMenuTitleView(base.Title));

			//Re-add all children elements to StackLayout
			for(int i = 0; i < list.Length; i++) {
				PageLayout.Children.Add(list[i]);
			}



			//Set parameters for DetailedButton
			DetailedButton newMessageButton = new DetailedButton();
			newMessageButton.Clicked += new EventHandler(NewMessageButton);
			newMessageButton.SetProperties("Select Trainer to Message");

			//Set parameters for DetailedButton
			DetailedButton messgeHistoryButton = new DetailedButton();
			messgeHistoryButton.Clicked += new EventHandler(MessageHistoryButton);
			messgeHistoryButton.SetProperties("View Previous Messages");

			//Add buttons to StackLayout
			ContentLayout.Children.Add(newMessageButton);
			ContentLayout.Children.Add(messgeHistoryButton);


			// With a null user, User stays null and that null is passed to both pages opened from
			// here.
			if(_user != null) {
				User = _user;
			}
		}

		/// <summary>
		/// Opens page to select trainer
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">Click parameters</param>
		private async void NewMessageButton(Object sender, EventArgs e) {
			if(_isRunning) {
				return;
			}
			// Both buttons share this flag, so further taps on either are ignored until this push
			// completes.
			_isRunning = true;

			await Navigation.PushAsync(new ContactSelectTrainerPage(User));

			_isRunning = false;
		}

		/// <summary>
		/// Opens page to view message history with selected trainer
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">Click parameters</param>
		private async void MessageHistoryButton(Object sender, EventArgs e) {
			if(_isRunning) {
				return;
			}
			_isRunning = true;

			await Navigation.PushAsync(new ContactHistoryPage(User));

			_isRunning = false;
		}



		/// <summary>
		/// Override back button functionality
		/// </summary>
		/// <returns>Boolean whether to continue with back page or not</returns>
		protected override bool OnBackButtonPressed() {
			// Pop only when a page lies below this one; returning true consumes the press, so the
			// platform's default back action neither pops a second page nor runs on the root page.
			if(Navigation.NavigationStack.Count > 1) {
				Navigation.PopAsync();

				return true;
			}

			return true;
		}
	}
}
