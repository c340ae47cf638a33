/*
 * Code-behind for a password-recovery page that runs in two stages: look up an account from a
 * typed email or user name, then send a PIN by the contact method the user picks. The constructor
 * puts a header with a "SEND NOW" text button above the XAML content and hides the contact-method
 * section. SubmitButtonClicked checks the input, the network and the server, then asks the view
 * model for the redacted account and reveals a checkbox for each contact detail it holds.
 * ContactMethodButton asks the view model to generate a PIN for the chosen medium and then opens
 * LoginEnterPinPage. Both handlers share the _isRunning guard and the single notificationCard
 * slot, and every path that shows an error card first removes any card already there.
 */
using System;
using System.Linq;
using Plugin.Connectivity;
using RestSharp.Extensions;
using TrainingSystem.Domain.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaTor.ViewModels;
using MilaTor.Scripts;
using MilaTor.Resources;


namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginForgotPasswordPage : ExtendedContentPage
    {
        /// <summary>
        /// The error overlay now in FullLayout, or null. Each error path removes the old card
        /// before adding a new one, so at most one is shown, and the dismiss handlers set this back
        /// to null.
        /// </summary>
        View notificationCard;
        Button headerTextButton;
        bool isNotificationDismissed;
        /// <summary>
        /// Set when a submit finds the entry empty and applies the alert colours. OnUserTextChanged
        /// reads it to know when to restore the normal colours.
        /// </summary>
        bool isNullOrEmpty;
        /// <summary>
        /// Re-entry guard shared by both async click handlers. Every return path sets it back to
        /// false, so a failed attempt never leaves the buttons locked out.
        /// </summary>
        bool _isRunning;

        /// <summary>
        /// Filled from the view model's redacted values after a successful lookup. Both start empty
        /// so the labels never show null.
        /// </summary>
        string userEmail;
        string userPhone;

        double _height;
        double _width;
        double _notyHeight;
        double _notyWidth;
        bool isSmallDevice = false;

        ForgotUNPWViewModel _viewModel;

        public LoginForgotPasswordPage()
        {
            userEmail = string.Empty;
            userPhone = string.Empty;
            InitializeComponent();
            BindingContext = _viewModel = new ForgotUNPWViewModel();

            NavigationPage.SetHasNavigationBar(this, false);

            _height = Application.Current.MainPage.Height;
            _width = Application.Current.MainPage.Width;
            // For a main page 900 units tall and 400 wide, these give a card area 200 tall and 390
            // wide.
            _notyHeight = _height / 4.5;
            _notyWidth = _width * .975;


            // MainDisplayInfo.Height is in physical pixels, not layout units, so the 900 threshold
            // is compared with the raw screen resolution.
            if (DeviceDisplay.MainDisplayInfo.Height < 900)
            {
                isSmallDevice = true;
            }

            if (Device.RuntimePlatform == "iOS")
            {
                UserEntry.Margin = new Xamarin.Forms.Thickness(10);
            }

            // The XAML children are copied to an array before Clear so they can be re-added after
            // the header. This makes the header the first child of PageLayout.
            var children = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();

            var headBtn = TextButtonBackTitleView(this.Title, "SEND NOW");
            headerTextButton = headBtn.textButton;
            // The header button is the page's first-stage action. It is hidden again once a lookup
            // succeeds.
            headBtn.textButton.Clicked += SubmitButtonClicked;
            PageLayout.Children.Add(headBtn.view);
            for (var i = 0; i < children.Length; i++)
            {
                PageLayout.Children.Add(children[i]);
            }
            // Hidden until a lookup returns an account with contact details.
            ContactMethodLayout.IsVisible = false;
        }

        /// <summary>
        /// Validates the entry, checks connectivity and the server, runs the lookup, and on success
        /// switches the page to contact-method selection. The button is greyed out at the start and
        /// re-enabled on each failure path.
        /// </summary>
        private async void SubmitButtonClicked(object sender, EventArgs e)
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            headerTextButton.IsEnabled = false;
            headerTextButton.Opacity = 0.5;

            // An empty entry gets alert colours and an error card. isNullOrEmpty lets typing undo
            // the styling later.
            if (string.IsNullOrEmpty(UserEntry.Text))
            {
                UserEntry.Placeholder = "";
                UserFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                UserEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                UserEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];

                if (notificationCard != null)
                {
                    FullLayout.Children.Remove(notificationCard);
                }
                var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.SubmissionError, NotificationMessage.ValidationError("email address", "user name"), "Dismiss", CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);

                isNullOrEmpty = true;
                headerTextButton.IsEnabled = true;
                headerTextButton.Opacity = 1;
                _isRunning = false;
                return;
            }

            if (UserEntry.Text.Contains('@'))
            {
                _viewModel.Email = UserEntry.Text;
            }
            else
            {
                _viewModel.Username = UserEntry.Text;
            }

            // WiFi alone is accepted. Cellular is accepted only when Xamarin.Essentials also
            // reports full Internet access, so cellular with constrained or no access shows the
            // internet-connection card.
            var connected = CrossConnectivity.Current.ConnectionTypes;
            var current = Xamarin.Essentials.Connectivity.NetworkAccess;

            if (connected.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi) ||
                    (connected.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular) &&
                     current == Xamarin.Essentials.NetworkAccess.Internet))
            {
                // The guard is released before the lookup is awaited. During the await, the
                // disabled header button is what stops a second submit.
                if (await IsServerReachableAndRunning())
                {
                    _isRunning = false;
                    await _viewModel.GetRedactedUserAsync(UserEntry.Text.Trim());
                }
                else
                {
                    if (notificationCard != null)
                    {
                        FullLayout.Children.Remove(notificationCard);
                    }
                    var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError, NotificationMessage.ServerConnection, "Dismiss", CardButton1Clicked);
                    notificationCard = card.overlay;
                    FullLayout.Children.Add(notificationCard);

                    headerTextButton.IsEnabled = true;
                    headerTextButton.Opacity = 1;
                    _isRunning = false;
                    return;
                }
            }
            else
            {
                if (notificationCard != null)
                {
                    FullLayout.Children.Remove(notificationCard);
                }
                var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError, NotificationMessage.InternetConnection, "Dismiss", CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);

                headerTextButton.IsEnabled = true;
                headerTextButton.Opacity = 1;
                _isRunning = false;
                return;
            }

            // A view-model error only re-enables the button and does not return. The found and
            // hydrated checks below still decide what is shown.
            if (!string.IsNullOrEmpty(_viewModel.ErrorMessage))
            {
                _isRunning = false;
                headerTextButton.IsEnabled = true;
                headerTextButton.Opacity = 1;
            }

            // The lookup found no account for the given text.
            if (!_viewModel.RedactedUserFound)
            {
                if (notificationCard != null)
                {
                    FullLayout.Children.Remove(notificationCard);
                }
                var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Error, NotificationMessage.ForgotPasswordValidationError, "Dismiss", CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);

                headerTextButton.IsEnabled = true;
                headerTextButton.Opacity = 1;
                _isRunning = false;
                return;
            }

            // An account was found, but the lookup holds no contact detail to send a PIN to.
            if (!_viewModel.RedactedUserHydrated)
            {
                if (notificationCard != null)
                {
                    FullLayout.Children.Remove(notificationCard);
                }
                var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Error, NotificationMessage.CustomError("Neither email nor phone number was found - please contact coordinator or support."), "Dismiss", CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);

                headerTextButton.IsEnabled = true;
                headerTextButton.Opacity = 1;
                _isRunning = false;
                return;
            }

            // HasValue comes from RestSharp.Extensions and tests the string for content. Without a
            // value, the field keeps its empty default.
            if (_viewModel.RedactedEmail.HasValue())
            {
                userEmail = _viewModel.RedactedEmail;
            }

            if (_viewModel.RedactedPhone.HasValue())
            {
                userPhone = _viewModel.RedactedPhone;
            }
            // The header button is hidden for good here, because the next step uses
            // ButtonContactMethod.
            headerTextButton.IsVisible = false;

            // The mask keeps the first character and adds one star for each remaining one, so
            // "maria" becomes "m****". The empty check above guarantees that index 0 exists.
            var stars = "";
            for (var i = 1; i < UserEntry.Text.Length; i++)
            {
                stars += "*";
            }
            var maskedName = UserEntry.Text[0].ToString() + stars;

            // The entry is locked so the text that was looked up cannot be edited while a contact
            // method is chosen.
            UserEntry.IsReadOnly = true;
            UserEntry.Opacity = 0.5;

            if (!string.IsNullOrEmpty(_viewModel.RedactedEmail))
            {
                EmailCheckLabel.Text = "Email: " + userEmail;
            }
            else
            {
                // With no redacted email, the email label and checkbox are disabled and hidden, so
                // only the phone option can be chosen.
                EmailCheckLabel.Text = "Email: " + maskedName + "@e****.com";

                EmailCheckLabel.IsEnabled = false;
                EmailCheckLabel.IsVisible = false;

                EmailCheckBox.IsEnabled = false;
                EmailCheckBox.IsVisible = false;
            }

            if (!string.IsNullOrEmpty(_viewModel.RedactedPhone))
            {
                PhoneCheckLabel.Text = "Phone: " + userPhone;
            }
            else
            {
                PhoneCheckBox.IsEnabled = false;
                PhoneCheckBox.IsVisible = false;

                PhoneCheckLabel.IsEnabled = false;
                PhoneCheckLabel.IsVisible = false;
            }

            ContactMethodLayout.IsVisible = true;

            _isRunning = false;
        }

        /// <summary>
        /// Acts only while the empty-input alert styling is on. The normal colours come back once
        /// the text is longer than 3 characters, that is, on the fourth character typed. A null
        /// Text throws inside the try, and the exception is only logged.
        /// </summary>
        private void OnUserTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isNullOrEmpty)
            {
                var username = (Entry)sender;

                try
                {
                    if (username.Text.Length > 3)
                    {
                        UserFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                        UserEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
                        UserEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
                        isNullOrEmpty = false;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception caught: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Dismiss handler passed to every card this page draws. It removes the card and frees the
        /// slot.
        /// </summary>
        private void CardButton1Clicked(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }
        }

        /// <summary>
        /// Besides removing a shown card, this resets ButtonContactMethod to its "SEND NOW" state.
        /// With no card present it does nothing at all.
        /// </summary>
        private void RequestNotificationClicked(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;

                isNotificationDismissed = true;

                ButtonContactMethod.Text = "SEND NOW";
                ButtonContactMethod.IsEnabled = true;
                ButtonContactMethod.Opacity = 1;
            }
        }

        /// <summary>
        /// Checking phone unchecks email. Unchecking does nothing, so both boxes may end up clear.
        /// The handler the uncheck fires in turn returns at once, so the two handlers never loop.
        /// </summary>
        private void PhoneCheckBoxChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!PhoneCheckBox.IsChecked)
            {
                return;
            }

            if (EmailCheckBox.IsChecked)
            {
                EmailCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Mirror of PhoneCheckBoxChanged: checking email unchecks phone, and unchecking does
        /// nothing.
        /// </summary>
        private void EmailCheckBoxChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!EmailCheckBox.IsChecked)
            {
                return;
            }

            if (PhoneCheckBox.IsChecked)
            {
                PhoneCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Second-stage action: sends a PIN to the redacted account by the chosen medium. If it
        /// succeeds, the PIN entry page is pushed. Clicks with no box checked only clear the guard.
        /// </summary>
        private async void ContactMethodButton(object sender, EventArgs e)
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;

            if (PhoneCheckBox.IsChecked || EmailCheckBox.IsChecked)
            {
                // If both boxes were checked, Email would win because it is assigned last. The
                // checkbox handlers normally keep at most one checked.
                if (PhoneCheckBox.IsChecked)
                {
                    _viewModel.NotificationMedium = NotificationMedium.Phone;
                }

                if (EmailCheckBox.IsChecked)
                {
                    _viewModel.NotificationMedium = NotificationMedium.Email;
                }

                if ((!EmailCheckBox.IsChecked) && (!PhoneCheckBox.IsChecked))
                {
                    _viewModel.ErrorMessage = "You must select a communication type";
                    _isRunning = false;
                    return;
                }

                // Same connectivity rule as the submit step: WiFi, or cellular with full Internet
                // access.
                var connected = CrossConnectivity.Current.ConnectionTypes;
                var current = Xamarin.Essentials.Connectivity.NetworkAccess;

                if (connected.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi) ||
                    (connected.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular) &&
                     current == Xamarin.Essentials.NetworkAccess.Internet))
                {
                    if (await IsServerReachableAndRunning())
                    {
                        // The PIN is requested for the account id kept from the lookup. The button
                        // then shows "SENDING" and is disabled, with the change queued on the main
                        // thread.
                        await _viewModel.GeneratePinAsync(_viewModel.RedactedUserId);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ButtonContactMethod.Text = "SENDING";
                            ButtonContactMethod.IsEnabled = false;
                            ButtonContactMethod.Opacity = 0.5;
                        }
                        );
                    }
                    else
                    {
                        if (notificationCard != null)
                        {
                            FullLayout.Children.Remove(notificationCard);
                        }
                        var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError, NotificationMessage.ServerConnection, "Dismiss", CardButton1Clicked);
                        notificationCard = card.overlay;
                        FullLayout.Children.Add(notificationCard);
                        _isRunning = false;
                        return;
                    }
                }
                else
                {
                    if (notificationCard != null)
                    {
                        FullLayout.Children.Remove(notificationCard);
                    }
                    var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError, NotificationMessage.InternetConnection, "Dismiss", CardButton1Clicked);
                    notificationCard = card.overlay;
                    FullLayout.Children.Add(notificationCard);
                    _isRunning = false;
                    return;
                }

                // After GeneratePinAsync, a non-empty ErrorMessage is treated as a failure: an
                // error card is shown and the button goes back to "SEND NOW".
                if (!string.IsNullOrEmpty(_viewModel.ErrorMessage))
                {
                    if (notificationCard != null)
                    {
                        FullLayout.Children.Remove(notificationCard);
                    }
                    var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Error, NotificationMessage.CustomError(_viewModel.ErrorMessage), "Dismiss", CardButton1Clicked);
                    notificationCard = card.overlay;

                    isNotificationDismissed = false;

                    FullLayout.Children.Add(notificationCard);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ButtonContactMethod.Text = "SEND NOW";
                        ButtonContactMethod.IsEnabled = true;
                        ButtonContactMethod.Opacity = 1;
                    }
                    );
                    _isRunning = false;
                }
                else
                {
                    // On success the button is reset before navigating, so it is ready if the user
                    // comes back to this page.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ButtonContactMethod.Text = "SEND NOW";
                        ButtonContactMethod.IsEnabled = true;
                        ButtonContactMethod.Opacity = 1;
                    }
                    );
                    _isRunning = false;
                    // The flag is true when email was chosen and false for phone. It is passed
                    // with the redacted account to the PIN entry page.
                    await Navigation.PushAsync(new LoginEnterPinPage(EmailCheckBox.IsChecked, _viewModel.AuthUserRedacted));
                }
            }
            else
            {
                _isRunning = false;
            }
        }
    }
}
