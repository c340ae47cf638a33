/*
 * Runs the profile screen where a signed-in user changes their username or password. Both
 * constructors move a title view to the top of PageLayout and bind a ProfileEditViewModel. The
 * click handlers validate the entry fields, recolor them to flag problems, call the view model,
 * and report each outcome by swapping a single notification overlay into FullLayout. The three
 * handlers share the _isRunning flag, so only one runs at a time, and the notificationCard field,
 * so each new message replaces the last. The username and password paths first require a
 * connection, and the password path re-authenticates the current password before building its
 * update request.
 */
using MilaTor.Resources;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using Plugin.Connectivity;
using System;
using System.Linq;
using TrainingSystem.Domain.Models;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ExtendedContentPage
    {
        /// <summary>
        /// Overlay currently layered over FullLayout, kept so the next message can remove it before
        /// adding its own. It is null until the first message is shown.
        /// </summary>
        private View notificationCard;
        private ProfileEditViewModel _viewModel;
        /// <summary>
        /// _height and _width hold the main page size read in the AuthUser constructor; the two
        /// _noty values are derived from them there.
        /// </summary>
        private double _height;
        private double _width;
        private double _notyHeight;
        private double _notyWidth;
        /// <summary>
        /// Set only when the constructor receives a non-null AuthUser. When it stays null,
        /// ChangePasswordClicked takes the user id from the token builder instead.
        /// </summary>
        private AuthUser User { get; set; }
        /// <summary>
        /// Set in the AuthUser constructor when the main display is under 900 pixels tall.
        /// </summary>
        private bool isSmallDevice = false;
        /// <summary>
        /// Re-entrancy guard shared by all three click handlers. It is set on entry and cleared on
        /// each exit path, so a second tap during a pending await returns at once. Any new path
        /// that returns without clearing it would leave all three buttons doing nothing.
        /// </summary>
        private bool _isRunning = false;

        /// <summary>
        /// Builds the page with no user, so the view model is created without an AuthUser and User
        /// stays null.
        /// </summary>
        public ProfilePage()
        {
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // On iOS the five entries get a 10-unit margin on every side; other platforms keep the
            // margins set in XAML.
            if (Device.RuntimePlatform == "iOS")
			{
                UsernameEntry1.Margin = new Thickness(10);
                UsernameEntry2.Margin = new Thickness(10);
                CurrentPasswordEntry.Margin = new Thickness(10);
                PasswordEntry1.Margin = new Thickness(10);
                PasswordEntry2.Margin = new Thickness(10);
			}

			// Snapshot the XAML children before clearing, since clearing the live collection drops
			// them. They are then re-added after the title view, in their original order, so the
			// title comes first.
			View[] layoutChildren = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();

            var logoView = SimpleMenuTitleView(Title);
            PageLayout.Children.Add(logoView);

            for (int i = 0; i < layoutChildren.Length; i++)
            {
                PageLayout.Children.Add(layoutChildren[i]);
            }

            // One assignment sets both, so the bindings and the handlers' _viewModel refer to the
            // same instance.
            BindingContext = _viewModel = new ProfileEditViewModel();
        }

        /// <summary>
        /// Main constructor: the same layout rebuild as the parameterless one, plus sizing and a
        /// user-specific view model. Application.Current.MainPage must already exist, because its
        /// size is read here.
        /// </summary>
        public ProfilePage(AuthUser _authUser)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            _height = Application.Current.MainPage.Height;
            _width = Application.Current.MainPage.Width;
            // Notification size is a fraction of the page: for a 900 by 400 page, 900 / 4.5 gives
            // a height of 200, and 400 * .975 gives a width of 390.
            _notyHeight = _height / 4.5;
            _notyWidth = _width * .975;

            if (DeviceDisplay.MainDisplayInfo.Height < 900)
                isSmallDevice = true;



            if (Device.RuntimePlatform == "iOS")
            {
                UsernameEntry1.Margin = new Thickness(10);
                UsernameEntry2.Margin = new Thickness(10);
                CurrentPasswordEntry.Margin = new Thickness(10);
                PasswordEntry1.Margin = new Thickness(10);
                PasswordEntry2.Margin = new Thickness(10);
            }

            View[] layoutChildren = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();

            var logoView = SimpleMenuTitleView(Title);
            PageLayout.Children.Add(logoView);

            for (int i = 0; i < layoutChildren.Length; i++)
            {
                PageLayout.Children.Add(layoutChildren[i]);
            }

            // With no user the page still loads, but the view model carries an error message and
            // User stays null.
            if (_authUser is null)
            {
                BindingContext = _viewModel = new ProfileEditViewModel();
                _viewModel.ErrorMessage = "User was null";
            }
            else
            {
                User = _authUser;
                BindingContext = _viewModel = new ProfileEditViewModel(_authUser);
            }
        }

		/// <summary>
		/// Validates every field at once through CheckForErrors and shows the result as a card.
		/// Nothing here is awaited, so the guard is held only while the validation runs.
		/// </summary>
		void SaveButtonClicked(object sender, EventArgs e)
		{
            if (_isRunning)
                return;
            else
                _isRunning = true;

            // -1 means every check passed. 0, 1 and 2 name the first failing check (current
            // password, usernames, new passwords), and they match the messages below.
            int result = CheckForErrors();
            string title, message;

			switch (result)
			{
				case -1:
                    title = "Save Successful!";
                    message = "Your profile information has been successfully updated.";
                    break;
                case 0:
                    title = "Error";
                    message = "That password is incorrect.";
                    break;
                case 1:
                    title = "Error";
                    message = "New Username fields do not match.";
                    break;
                case 2:
                    title = "Error";
                    message = "New Password fields do not match.";
                    break;
                default:
                    title = "Error";
                    message = "An unknown error has occured.";
                    break;
            }

            _isRunning = false;

            // Remove the previous overlay, so this handler never stacks a second card over the
            // page.
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
            }

            // The card is sized to FullLayout's current height and width, and its Dismiss button
            // is wired to CardButton1Clicked. The overlay is stored so the next message can remove
            // it.
            var notificationCardView = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.CustomType(title), NotificationMessage.CustomError(message), "Dismiss", CardButton1Clicked);
            notificationCard = notificationCardView.overlay;
            FullLayout.Children.Add(notificationCard);
        }
		/// <summary>
		/// Changes the username after three checks: a connection, server reachability and matching
		/// entries. Each branch ends by drawing exactly one notification card.
		/// </summary>
		private async void ChangeUsernameClicked(object sender, EventArgs e){

            if (_isRunning)
                return;
            else
                _isRunning = true;

            var networkType = CrossConnectivity.Current.ConnectionTypes;
            // Requires a WiFi or cellular connection before contacting the server; otherwise the
            // internet-connection card is shown.
            if (networkType.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi) || networkType.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular)
                && Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The server is probed before the entries are validated. If it is unreachable, the
                // server-connection card appears and the entries are left as typed.
                var isConnectionSuccess = await IsServerReachableAndRunning();
                if (isConnectionSuccess)
                {
                    string title, message;
                    NotificationCardView notificationCardView;
                    switch (CheckForUsernameErrors())
                    {
                        case -1:
                            // Disable and dim the button before the await, so it cannot be tapped
                            // again while the request is pending.
                            changeUsernameButton.IsEnabled = false;
                            changeUsernameButton.Opacity = .5;

                            var succeeded = await _viewModel.ChangeUsername(UsernameEntry1.Text);
                            // Both entries are cleared whether or not the change succeeded, so a
                            // retry means typing both fields again.
                            if (succeeded)
                            {
                                UsernameEntry1.Text = "";
                                UsernameEntry2.Text = "";

                                title = "Save Successful!";
                                message = "Your profile information has been successfully updated.";
                            }
                            else
                            {
                                UsernameEntry1.Text = "";
                                UsernameEntry2.Text = "";

                                title = "Warning!";
                                message = $"There was an error changing your username, please try again if the proplem persists please contact your administrator.";
                            }
                            _isRunning = false;
                            break;
                        case 0:
                            title = "Error";
                            message = "The new username and confirmation username do not match.";
                            _isRunning = false;
                            break;
                        default:
                            title = "Error";
                            message = "An unknown error has occured.";
                            _isRunning = false;
                            break;
                    }
                    // Cleared after the switch as well as in each case, so the guard is released
                    // whichever case ran.
                    _isRunning = false;
                    if (notificationCard != null)
                    {
                        FullLayout.Children.Remove(notificationCard);
                    }

                    notificationCardView = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.CustomType(title), NotificationMessage.CustomError(message), "Dismiss", CardButton1Clicked);
                    notificationCard = notificationCardView.overlay;
                    FullLayout.Children.Add(notificationCard);
                }
                else
                {
                    // Server unreachable: release the guard and show the server-connection card
                    // instead of the validation result.
                    _isRunning = false;
                    if (notificationCard != null)
                    {
                        FullLayout.Children.Remove(notificationCard);
                    }

                    var notificationCardView = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError, NotificationMessage.ServerConnection, "Dismiss", CardButton1Clicked);
                    notificationCard = notificationCardView.overlay;
                    FullLayout.Children.Add(notificationCard);
                }
            }
			else
			{
                // No usable connection: release the guard and show the internet-connection card
                // without touching the entries.
                _isRunning = false;
                if (notificationCard != null)
                {
                    FullLayout.Children.Remove(notificationCard);
                }

                var notificationCardView = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError, NotificationMessage.InternetConnection, "Dismiss", CardButton1Clicked);
                notificationCard = notificationCardView.overlay;
                FullLayout.Children.Add(notificationCard);
            }
		}
        /// <summary>
        /// Changes the password in this order: re-authenticate with the current password, validate
        /// the new entries, send a ChangePasswordRequest, then update the stored token with the new
        /// password.
        /// </summary>
        private async void ChangePasswordClicked(object sender, EventArgs e)
        {
            if (_isRunning)
                return;
            else
                _isRunning = true;

            var networkType = CrossConnectivity.Current.ConnectionTypes;
            string title, message;
            if (networkType.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi) || networkType.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular)
                && Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // Authentication is awaited before validation because its result is an input
                    // to CheckForPasswordErrors.
                    var isAuthSuccess = await _viewModel.AuthenticateCurrentUser(CurrentPasswordEntry.Text);
                    var token = _viewModel.TokenBuilder;

                    NotificationCardView notificationCardView;
                    // Codes as the messages state: -1 passes, 0 wrong current password, 1 new
                    // passwords differ, 2 length outside 8 to 16.
                    switch (CheckForPasswordErrors(isAuthSuccess))
                    {
                        case -1:
                            ChangePasswordRequest request = new ChangePasswordRequest();
                            // Prefer the id of the user passed to the constructor; with none, use
                            // the id held by the token builder.
                            if (User != null)
                            {
                                request.UserId = User.Id;
                            }
                            else
                            {
                                request.UserId = token.CurrentUserId;
                            }
                            
                            request.NewPassword = PasswordEntry1.Text;
                            request.ConfirmPassword = PasswordEntry2.Text;
                            var succeeded = await _viewModel.UpdatePassword(request);

                            if (succeeded)
                            {
                                // Capture the new password before the entries are cleared below,
                                // because UpdateToken needs it after PasswordEntry1 is emptied.
                                string newPass = PasswordEntry1.Text;
                                this.changePasswordButton.IsEnabled = false;
                                changePasswordButton.Opacity = .5;
                                CurrentPasswordEntry.Text = "";
                                PasswordEntry1.Text = "";
                                PasswordEntry2.Text = "";

                                title = "Success";
                                message = "Your password has been updated";
                                // The token is updated only after the server change has succeeded,
                                // and it uses the captured password.
                                await _viewModel.UpdateToken(token, newPass);
                            }
                            else
                            {
                                // On failure the button is re-enabled and all three entries are
                                // cleared, so the user must retype the current and new passwords.
                                this.changePasswordButton.IsEnabled = true;
                                CurrentPasswordEntry.Text = "";
                                PasswordEntry1.Text = "";
                                PasswordEntry2.Text = "";

                                title = "Warning";
                                message = $"There was an issue updating your password, please try again. If the issue persists please contact your administrator";
                            }
                            _isRunning = false;
                            break;
                        case 0:
                            title = "Error";
                            message = "Your current password is incorrect.";
                            _isRunning = false;
                            break;
                        case 1:
                            title = "Error";
                            message = "The new password and confirmation password do not match.";
                            _isRunning = false;
                            break;
                        case 2:
                            title = "Error";
                            message = "The new password must be between 8 and 16 characters long.";
                            _isRunning = false;
                            break;
                        default:
                            title = "Error";
                            message = "An unknown error has occured.";
                            _isRunning = false;
                            break;
                    }
                    _isRunning = false;
                    if (notificationCard != null)
                    {
                        FullLayout.Children.Remove(notificationCard);
                    }

                    notificationCardView = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.CustomType(title), NotificationMessage.CustomError(message), "Dismiss", CardButton1Clicked);
                    notificationCard = notificationCardView.overlay;
                    FullLayout.Children.Add(notificationCard);
                }
                catch (Exception ex)
                {
                    // An exception from authentication, the update or the token step only releases
                    // the guard. No card is drawn, so any earlier card stays on screen.
                    _isRunning = false;
                    var test = ex.Message;
                }
            }
            else
            {
                // No usable connection: release the guard and show the internet-connection card
                // without authenticating.
                _isRunning = false;
                if (notificationCard != null)
                {
                    FullLayout.Children.Remove(notificationCard);
                }

                var notificationCardView = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError, NotificationMessage.InternetConnection, "Dismiss", CardButton1Clicked);
                notificationCard = notificationCardView.overlay;
                FullLayout.Children.Add(notificationCard);
            }
        }
		/// <summary>
		/// Checks three stages in order (current password, usernames, new passwords) and returns at
		/// the first failure. Each stage that passes resets its fields to the normal colors. Stages
		/// after a failure are not touched, so they keep whatever colors they had before.
		/// </summary>
		int CheckForErrors()
		{
			// The current password is compared only when a new username or new password has been
			// entered. If both are empty, this stage passes.
			if (!String.IsNullOrEmpty(UsernameEntry1.Text) || !String.IsNullOrEmpty(PasswordEntry1.Text))
			{
				// Compared with the password held by TokenBuilder, not checked against the server.
				// As a string comparison, a null Text does not equal an empty one.
				if (CurrentPasswordEntry.Text != _viewModel.TokenBuilder.CurrentPassword)
				{
					CurrentPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
					CurrentPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
					CurrentPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
					CurrentPasswordEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];

					return 0;
				}
			}

			CurrentPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
			CurrentPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
			CurrentPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
			CurrentPasswordEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];

			// Plain string equality: two empty fields match, and case counts. Example: "ann" and
			// "Ann" differ, so both username fields turn red and 1 is returned before the password
			// fields are recolored.
			if (UsernameEntry1.Text != UsernameEntry2.Text)
			{
				UsernameFrame1.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
				UsernameFill1.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
				UsernameEntry1.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
				UsernameEntry1.TextColor = App.ColorDictionary[AppColor.AlertDark];

				UsernameFrame2.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
				UsernameFill2.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
				UsernameEntry2.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
				UsernameEntry2.TextColor = App.ColorDictionary[AppColor.AlertDark];

				return 1;
			}

			UsernameFrame1.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
			UsernameFill1.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
			UsernameEntry1.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
			UsernameEntry1.TextColor = App.ColorDictionary[AppColor.TextPrimary];

			UsernameFrame2.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
			UsernameFill2.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
			UsernameEntry2.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
			UsernameEntry2.TextColor = App.ColorDictionary[AppColor.TextPrimary];

			// Reached only after the current-password and username stages have both passed.
			if (PasswordEntry1.Text != PasswordEntry2.Text)
			{
				PasswordFrame1.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
				PasswordFill1.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
				PasswordEntry1.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
				PasswordEntry1.TextColor = App.ColorDictionary[AppColor.AlertDark];

				PasswordFrame2.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
				PasswordFill2.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
				PasswordEntry2.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
				PasswordEntry2.TextColor = App.ColorDictionary[AppColor.AlertDark];

				return 2;
			}

			PasswordFrame1.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
			PasswordFill1.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
			PasswordEntry1.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
			PasswordEntry1.TextColor = App.ColorDictionary[AppColor.TextPrimary];

			PasswordFrame2.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
			PasswordFill2.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
			PasswordEntry2.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
			PasswordEntry2.TextColor = App.ColorDictionary[AppColor.TextPrimary];

			// All three stages passed, and every field is back to its normal colors.
			return -1;
		}
        /// <summary>
        /// Username-only check used by ChangeUsernameClicked. Unlike CheckForErrors, it returns 0
        /// for a mismatch, and it returns -1 whenever the two fields are equal, including when both
        /// are empty.
        /// </summary>
        int CheckForUsernameErrors()
        {
            if (UsernameEntry1.Text != UsernameEntry2.Text)
            {
                UsernameFrame1.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                UsernameFill1.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                UsernameEntry1.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                UsernameEntry1.TextColor = App.ColorDictionary[AppColor.AlertDark];

                UsernameFrame2.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                UsernameFill2.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                UsernameEntry2.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                UsernameEntry2.TextColor = App.ColorDictionary[AppColor.AlertDark];

                return 0;
            }

            // Matching fields clear any red state left by an earlier mismatch.
            UsernameFrame1.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
            UsernameFill1.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
            UsernameEntry1.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
            UsernameEntry1.TextColor = App.ColorDictionary[AppColor.TextPrimary];

            UsernameFrame2.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
            UsernameFill2.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
            UsernameEntry2.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
            UsernameEntry2.TextColor = App.ColorDictionary[AppColor.TextPrimary];

            return -1;
        }
	}
}
