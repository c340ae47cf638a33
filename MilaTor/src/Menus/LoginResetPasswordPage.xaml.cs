/*
 * Runs the screen where a user enters and confirms a new password after a reset request. The
 * constructor builds the view model from the request and moves the XAML children below a title bar
 * whose SAVE button starts disabled. OnTextChanged enables that button once both fields hold more
 * than four characters, and clears red alert styling. SaveButtonClicked checks for empty fields, a
 * mismatch, network access and server reachability in that order, then sends the request through
 * the view model and either leaves the page or shows an error card. The notificationCard field is
 * shared by these handlers so that at most one card is on screen at a time.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using MilaTor.Resources;
using TrainingSystem.Domain.Models;
using Plugin.Connectivity.Abstractions;
using System.Linq;
using Xamarin.Essentials;
using Plugin.Connectivity;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginResetPasswordPage : ExtendedContentPage
    {
        /// <summary>
        /// The overlay card currently in FullLayout, or null; every path that shows a card first
        /// removes the old one, and CardButton1Clicked removes it and resets this to null.
        /// </summary>
        View notificationCard;
        LoginResetPasswordViewModel _viewModel;
        TextButtonTitleView newView;
        double _height, _width, _notyWidth, _notyHeight;
        bool isSmallDevice;
        string debugUsername = "Username";

        public LoginResetPasswordPage(ChangePasswordRequest changePasswordRequest)
        {
            InitializeComponent();
            BindingContext = _viewModel = new LoginResetPasswordViewModel(changePasswordRequest);
            NavigationPage.SetHasNavigationBar(this, false);

            _height = Application.Current.MainPage.Height;
            _width = Application.Current.MainPage.Width;

            // Derived from the main page size at construction time; for example, a 900-unit-high,
            // 400-unit-wide page gives 200 and 390.
            _notyHeight = _height / 4.5;
            _notyWidth = _width * 0.975;
            // MainDisplayInfo.Height is in physical pixels, not layout units, so a display under
            // 900 pixels tall counts as small.
            if (DeviceDisplay.MainDisplayInfo.Height < 900)
            {
                isSmallDevice = true;
            }
            // On iOS only, both entries get a 10-unit margin on every side.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {

                NewPasswordEntry.Margin = new Thickness(10);
                ConfirmPasswordEntry.Margin = new Thickness(10);
            }

            // The children are copied to an array before Clear, because clearing would otherwise
            // empty the only list of them. The title bar is then added first and the original
            // children are re-added in their old order, so the bar sits on top.
            var toMove = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();

            newView = TextButtonBackTitleView(Title, "SAVE");
            // Saving stays impossible until OnTextChanged sees enough text in both fields.
            newView.textButton.IsEnabled = false;
            newView.textButton.Clicked += SaveButtonClicked;
            PageLayout.Children.Add(newView.view);

            for (var i = 0; i < toMove.Length; i++)
            {
                PageLayout.Children.Add(toMove[i]);
            }
        }

        async void SaveButtonClicked(object sender, EventArgs e)
        {
            // Empty input is checked before the match check. Both fields share one message, but
            // only the field that is actually empty gets the alert colours.
            if (String.IsNullOrEmpty(NewPasswordEntry.Text) || String.IsNullOrEmpty(ConfirmPasswordEntry.Text))
            {
                if (notificationCard != null)
                    FullLayout.Children.Remove(notificationCard);
                NotificationCardView card = DrawNotificationCard((FullLayout.Height), FullLayout.Width,
                            NotificationType.SubmissionError, NotificationMessage.CustomError("Please enter your new password in both fields."),
                            "Dismiss", CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);

                if (String.IsNullOrEmpty(NewPasswordEntry.Text))
                {
                    NewPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                    NewPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                    // The placeholder is blanked, so the red styling alone marks the empty field.
                    NewPasswordEntry.Placeholder = "";
                    NewPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                    NewPasswordEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
                }
                if (String.IsNullOrEmpty(ConfirmPasswordEntry.Text))
                {
                    ConfirmPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                    ConfirmPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                    ConfirmPasswordEntry.Placeholder = "";
                    ConfirmPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                    ConfirmPasswordEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
                }

                return;
            }
            // This is an ordinal, case-sensitive comparison, so strings that differ only by case
            // or by trailing spaces count as a mismatch and both fields are marked.
            if (NewPasswordEntry.Text != ConfirmPasswordEntry.Text)
            {
                if (notificationCard != null)
                    FullLayout.Children.Remove(notificationCard);
                NotificationCardView card = DrawNotificationCard(FullLayout.Height, FullLayout.Width,
                            NotificationType.SubmissionError, NotificationMessage.PasswordMatchError,
                            "Dismiss", CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);

                NewPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                NewPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                NewPasswordEntry.Placeholder = "";
                NewPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                NewPasswordEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
                ConfirmPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                ConfirmPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                ConfirmPasswordEntry.Placeholder = "";
                ConfirmPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                ConfirmPasswordEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];

                return;
            }

            // The device counts as online if Wi-Fi is listed at all, or if cellular is listed and
            // Xamarin.Essentials reports full Internet access; Wi-Fi alone skips the NetworkAccess
            // check.
            IEnumerable<ConnectionType> connTypes = CrossConnectivity.Current.ConnectionTypes;
            NetworkAccess access = Connectivity.NetworkAccess;

            if (connTypes.Contains(ConnectionType.WiFi) || (connTypes.Contains(ConnectionType.Cellular) && access == NetworkAccess.Internet))
            {
                // The server is probed only after the local network check passes; on failure a
                // server-connection card is shown and nothing is sent.
                if (await IsServerReachableAndRunning())
                {
                    // The entered values are passed unchanged. The result is read afterwards from
                    // _viewModel.PasswordReset, below.
                    await _viewModel.SendPasswordChangeRequest(NewPasswordEntry.Text, ConfirmPasswordEntry.Text);
                }
                else
                {
                    if (notificationCard != null)
                        FullLayout.Children.Remove(notificationCard);
                    NotificationCardView card = DrawNotificationCard((FullLayout.Height), FullLayout.Width,
                                NotificationType.ConnectionError, NotificationMessage.ServerConnection,
                                "Dismiss", CardButton1Clicked);
                    notificationCard = card.overlay;
                    FullLayout.Children.Add(notificationCard);
                    return;
                }
            }
            else
            {
                if (notificationCard != null)
                    FullLayout.Children.Remove(notificationCard);
                NotificationCardView card = DrawNotificationCard((FullLayout.Height), FullLayout.Width,
                            NotificationType.ConnectionError, NotificationMessage.InternetConnection,
                            "Dismiss", CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);
                return;
            }
            
            // This is reached only after the request was sent, because every other branch above
            // returns.
            if (_viewModel.PasswordReset)
            {
                // The two pages under this one (reset request, then help) are removed before this
                // page, so the login page is shown again.
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                // The same index is used twice because each removal shifts the next page down into
                // that slot. With a stack of [Login, Help, Request, Reset], Count is 4, so index 2
                // removes Request; the stack becomes [Login, Help, Reset], Count is 3, and index 1
                // removes Help.
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                Navigation.RemovePage(this);
            }
            else
            {
                if (notificationCard != null)
                    FullLayout.Children.Remove(notificationCard);
                NotificationCardView card = DrawNotificationCard(FullLayout.Height, FullLayout.Width,
                            NotificationType.Error, NotificationMessage.RequestError,
                            "Dismiss", CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);
            }
        }

        /// <summary>
        /// This is the Dismiss handler for every card. Because of the null check, a second call
        /// after the card is gone does nothing.
        /// </summary>
        void CardButton1Clicked(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // If either entry's Text is null, for example a field never typed in, .Length throws.
            // The catch logs it, so the button keeps its previous state.
            try
            {
                // A red field returns to normal colours once it holds more than three characters,
                // checked by comparing its current frame colour with the alert colour.
                if (NewPasswordFrame.BackgroundColor == App.ColorDictionary[AppColor.AlertDark] && NewPasswordEntry.Text.Length > 3)
                {
                    NewPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
                    NewPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                    NewPasswordEntry.Placeholder = "";
                    NewPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextSecondary];
                    NewPasswordEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
                }
                if (ConfirmPasswordFrame.BackgroundColor == App.ColorDictionary[AppColor.AlertDark] && ConfirmPasswordEntry.Text.Length > 3)
                {
                    ConfirmPasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
                    ConfirmPasswordFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                    ConfirmPasswordEntry.Placeholder = "";
                    ConfirmPasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextSecondary];
                    ConfirmPasswordEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
                }
                // The threshold here is stricter than the styling reset above: lengths of 5 and 4
                // clear both alerts but leave Save disabled, while 5 and 5 enable it.
                if (NewPasswordEntry.Text.Length > 4 && ConfirmPasswordEntry.Text.Length > 4)
                    newView.textButton.IsEnabled = true;
                else
                    newView.textButton.IsEnabled = false;
            }
            catch (Exception ex)
            {
                // Exceptions go only to the console; nothing is shown to the user.
                Console.WriteLine("Exception caught: {0}", ex);
            }
        }
    }
}
