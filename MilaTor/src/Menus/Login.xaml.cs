/*
 * Runs the sign-in screen. The constructor sizes a notification card from the main display and
 * shrinks the layout on small screens. SignInButton checks both entries, then connectivity, then
 * logs in through the view model, and on success replaces the app's main page with MainPage for
 * the returned user. Failures show a card overlay held in notificationCard; SignInButton removes
 * any earlier card before adding one, and CardButton1Clicked removes it and re-enables the sign-in
 * button. The help and terms buttons share the _isRunning flag, so a second tap is ignored while a
 * push is in progress.
 */
using Plugin.Connectivity;
using System;
using MilaTor.Scripts;
using System.Threading.Tasks;
using System.Threading;
using MilaTor.Models;
using System.Linq;
using System.Collections.Generic;
using MilaTor.Resources;
using Xamarin.Forms;
using Essentials = Xamarin.Essentials;

using Device = Xamarin.Forms.Device;
using Entry = Xamarin.Forms.Entry;
using EntryCell = Xamarin.Forms.EntryCell;
using Frame = Xamarin.Forms.Frame;
using ListView = Xamarin.Forms.ListView;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Picker = Xamarin.Forms.Picker;
using ProgressBar = Xamarin.Forms.ProgressBar;
using StackLayout = Xamarin.Forms.StackLayout;
using Thickness = Xamarin.Forms.Thickness;
using View = Xamarin.Forms.View;
using MilaTor.ViewModels;
using MilaTor.Scripts.CustomRenderer;

namespace MilaTor.Menus
{
    
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class LoginPage : ExtendedContentPage
    {
        // Notification Views
        View notificationCard;

        /// <summary>
        /// Also the page's BindingContext. After UserLogin it holds Username, Password, User and
        /// the _errorMessage that SignInButton reads.
        /// </summary>
        LoginViewModel _viewModel;
        /// <summary>
        /// Copied from the view model once at construction and then set only by this page.
        /// NeedHelpButton and TermsOfUseButton return early while it is true.
        /// </summary>
        bool IsBusy;

        /// <summary>
        /// Set when SignInButton finds an empty entry. OnTextChanged does nothing unless it is
        /// true.
        /// </summary>
        bool failedValidation;
        /// <summary>
        /// Set to true when the small-screen adjustments in the constructor are applied.
        /// </summary>
        bool isSmallDevice;

        /// <summary>
        /// Guards the help and terms navigation so only one PushAsync runs at a time.
        /// </summary>
        bool _isRunning;

        /// <summary>
        /// Raw pixel size of the main display, not layout units, so the small-screen thresholds
        /// below are pixel counts.
        /// </summary>
        double _height;
        double _width;

        /// <summary>
        /// Card size in layout units, used as the absolute width and height of the card in
        /// PermissionsButton.
        /// </summary>
        double _notyHeight;
        double _notyWidth;

        public LoginPage()
        {
            InitializeComponent();

            // One instance is both the binding source and the object this code calls, so values
            // set on _viewModel are what the bindings see.
            BindingContext = _viewModel = new LoginViewModel();
            IsBusy = _viewModel.IsBusy;

            // The login page should not have a navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

            // Get the height and width of the display
            var displayInfo = Essentials.DeviceDisplay.MainDisplayInfo;
            this._height = displayInfo.Height;
            this._width = displayInfo.Width;

            // The card is 35% of the display height and 80% of its width, in layout units (the
            // pixels divided by the density). For example, a 1920 by 1080 display at density 3
            // gives a 224 by 288 card.
            this._notyHeight = 0.35 * this._height / displayInfo.Density;
            this._notyWidth = 0.8 * this._width / displayInfo.Density;

            // If small phone, apply fixes
            if (this._height < 900 || (Device.RuntimePlatform == "iOS" && this._height < 1200))
            {
                // The test uses raw pixel height. An 800-pixel display counts as small on any
                // platform, while a 1136-pixel display counts only on iOS, whose bound is 1200.
                isSmallDevice = true;

                StackLayout.Margin = 0;
                ContentView.Margin = 0;

                CopyrightLabel.IsVisible = false;

                LogoImage.HeightRequest = 62.5;
                // The negative top margin pulls the shrunken logo up by 60 units.
                LogoImage.Margin = new Thickness(0, -60, 0, 5);

                BeldeTraLabel.FontSize =    10;
                TrademarkLabel.FontSize =   7;
                TrainingLabel.FontSize = -50;
                LearningCenterLabel.FontSize = 14;
            }

            // OnSizeChanged then runs on each resize or rotation and rearranges the stack for the
            // new proportions.
            SizeChanged += OnSizeChanged;

            // Add version number to app to screen
            AppVersionLabel.Text = "App Version " + Essentials.AppInfo.Version?.ToString();

            NavigationPage.SetHasNavigationBar(this, false);

            if (Device.RuntimePlatform == "iOS")
            {
                // Only iOS entries get a 10-unit margin on every side.
                LoginEntry.Margin = new Thickness(10);
                PasswordEntry.Margin = new Thickness(10);
            }
        }


        // Used from logout options ( app settings -> user account -> log out button)
        public LoginPage(bool isLogout)
            : this()
        {
            // The logout runs on the thread pool without being awaited, so the constructor returns
            // and the page shows while the logout may still be running.
            if (isLogout)
            {
                Task.Run(async () =>
                {
                    await this._viewModel.UserLogout();
                });
                
            }
        }

        // Validates the entries and signs the user in
        async void SignInButton(object sender, EventArgs e)
        {
            // Both texts are read once. Each is copied into the view model only after it passes
            // its own empty check.
            var username = LoginEntry.Text;
            var password = PasswordEntry.Text;
            var tokenSource = new CancellationTokenSource();

            // Prevent operation from running again
            IsBusy = true;

            // Verify that both username and password are not empty
            if (string.IsNullOrEmpty(username))
            {
                // An empty username returns before the password is checked, so at most one entry
                // is flagged per attempt.
                LoginFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                LoginFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                LoginEntry.Placeholder = "Username is required";
                LoginEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                LoginEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
                failedValidation = true;

                IsBusy = false;
                return;
            }
            else
            {
                // A passing entry gets its normal colours back, which clears any alert styling
                // left from an earlier attempt.
                _viewModel.Username = username;
                LoginFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
                LoginFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                LoginEntry.Placeholder = "";
                LoginEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
                LoginEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
            }

            if (string.IsNullOrEmpty(password))
            {
                PasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                PasswordFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                PasswordEntry.Placeholder = "Password is required";
                PasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                PasswordEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
                failedValidation = true;

                IsBusy = false;
                return;
            }
            else
            {
                _viewModel.Password = password;
                PasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
                PasswordFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                PasswordEntry.Placeholder = "";
                PasswordEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
                PasswordEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
            }

            
            
            // Prevent the button from being clicked again while signing in
            ButtonSignIn.IsEnabled = false;

            // Any one of three signals is enough to continue: the plugin reports cellular, the
            // plugin reports WiFi, or Essentials reports internet access.
            var networkConnection = Plugin.Connectivity.CrossConnectivity.Current.ConnectionTypes;
            if (networkConnection.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular) ||
                networkConnection.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi)    ||
                Essentials.Connectivity.NetworkAccess == Essentials.NetworkAccess.Internet)
            {
                // Is android, and has no aws endpoint.
                if (Xamarin.Forms.Device.RuntimePlatform == "Android" && !App.AWSMessaging.HasAWSEndpoint())
                {
                    // Only on Android, and only when no endpoint exists yet. This happens before
                    // login, ahead of the later GetAWSEndpoint check.
                    App.AWSMessaging.RegisterAWSEndpoint();
                }

                if (!string.IsNullOrEmpty(_viewModel.Username) && !string.IsNullOrEmpty(_viewModel.Password))
                {
                    /* Begin the authentication process */
                    /* Disable the button ( preventing multiple service calls ) */
                    ButtonSignIn.Text = String.Format("LOGGING IN");
                    ButtonSignIn.IsEnabled = false;
                    ButtonSignIn.Opacity = 0.5;

                    // UserLogin returns a success flag. Any error text is read afterwards from
                    // _viewModel._errorMessage.
                    var loginSuccess = await _viewModel.UserLogin();
                    // A non-empty message shows a card whether or not loginSuccess is true, and
                    // the message is then cleared for the next attempt.
                    if (_viewModel._errorMessage != string.Empty)
                    {
                        var errorMessage = _viewModel._errorMessage;

                        // Messages that mention "unauthorized" or the failed username lookup get
                        // the improper-credentials card. Any other message gets the generic
                        // request-error card.
                        if (!string.IsNullOrEmpty(errorMessage) &&
                            errorMessage.Contains("unauthorized") ||
                            errorMessage.Contains("Could not get user for username"))
                        {
                            /*  remove overlay card */
                            if (this.notificationCard != null)
                            {
                                PageLayout.Children.Remove(notificationCard);
                            }

                            // The card is sized from PageLayout's current height and width, and
                            // its Dismiss button is wired to CardButton1Clicked.
                            NotificationCardView notyCard = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.Unauthorized, NotificationMessage.ImproperCredentials, "Dismiss", CardButton1Clicked);
                            this.notificationCard = notyCard.overlay;
                            PageLayout.Children.Add(this.notificationCard);
                        }
                        else
                        {
                            /*  remove overlay card */
                            if (this.notificationCard != null)
                            {
                                PageLayout.Children.Remove(notificationCard);
                            }

                            NotificationCardView notyCard = DrawNotificationCard(PageLayout.Height, 
                                PageLayout.Width, NotificationType.Unauthorized, NotificationMessage.RequestError, "Dismiss", CardButton1Clicked);
                            this.notificationCard = notyCard.overlay;
                            PageLayout.Children.Add(this.notificationCard);
                        }

                        // Resets the page so the next tap starts with an empty message and an
                        // enabled button.
                        IsBusy = false;
                        _viewModel._errorMessage = string.Empty;
                        ButtonSignIn.Text = "SIGN IN";
                        ButtonSignIn.IsEnabled = true;
                    }

                    /* Catch - User created, but null. */
                    if (loginSuccess && _viewModel.User == null)
                    {
                        /*  remove overlay card */
                        if (this.notificationCard != null)
                        {
                            PageLayout.Children.Remove(notificationCard);
                        }

                        NotificationCardView notyCard = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.Unauthorized, NotificationMessage.RequestError, "Dismiss", CardButton1Clicked);
                        this.notificationCard = notyCard.overlay;
                        PageLayout.Children.Add(this.notificationCard);

                        // A success with a null User is treated as a failure, so MainPage is never
                        // built without a user. The else branch below then re-enables the button.
                        loginSuccess = false;
                    }

                    // Add AWS Endpoint here. 
                    // If user is not subscribed to endpoint, subscribe.
                    if (loginSuccess)
                    {
                        // The button stays disabled on success because the whole page is about to
                        // be replaced.
                        ButtonSignIn.Text = "SIGN IN";
                        ButtonSignIn.IsEnabled = false;
                        ButtonSignIn.Opacity = 1;

                        // Subscribing happens only when an endpoint exists. Every outcome, a
                        // thrown exception included, is only logged, and the code goes on to
                        // MainPage regardless.
                        if (!string.IsNullOrEmpty(App.AWSMessaging.GetAWSEndpoint()))
                        {
                            try
                            {
                                var subscribeAWSEndpoint = await _viewModel.SubscribeToAWS(App.AWSMessaging.GetAWSEndpoint());
                                if (subscribeAWSEndpoint)
                                    System.Console.WriteLine("AWS Endpoint connected successfully");
                                else
                                    System.Console.WriteLine("AWS Endpoint failed to connect");
                            }
                            catch
                            {
                                System.Console.WriteLine("AWS Endpoint failed to connect: " + _viewModel._errorMessage);
                            }
                        }
                        else
                        {
                            System.Console.WriteLine("WARNING!: AWS Endpoint has not been created!");
                        }

                        // Setting MainPage replaces the page instead of pushing it, so this login
                        // page is no longer on a navigation stack.
                        App.Current.MainPage = new MainPage(_viewModel.User);
                    }
                    else
                    {
                        // A failed login restores the button's text, enabled state and full
                        // opacity.
                        ButtonSignIn.Text = "SIGN IN";
                        ButtonSignIn.IsEnabled = true;
                        ButtonSignIn.Opacity = 1;
                        IsBusy = false;
                    }
                }
                else
                {
                    _viewModel._errorMessage = "Authuser was / is null.";
                }
            }
            else
            {
                /*  remove overlay card */
                if (this.notificationCard != null)
                {
                    PageLayout.Children.Remove(notificationCard);
                }

                // With no connection the ConnectionError card is shown. The button, disabled
                // earlier, stays disabled until Dismiss runs CardButton1Clicked.
                NotificationCardView notyCard = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError,
                    NotificationMessage.InternetConnection, "Dismiss", CardButton1Clicked);
                this.notificationCard = notyCard.overlay;
                PageLayout.Children.Add(this.notificationCard);
            }

            // Runs after every path that got past the empty-entry checks.
            IsBusy = false;
        }

        // Validate content while user is typing
        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Does nothing until a sign-in attempt has flagged an empty entry.
            if (failedValidation)
            {
                var entry = (Entry)sender;

                try
                {
                    // The styling clears on the fourth character, for example when "abc" becomes
                    // "abcd". If Text is null, the exception is caught below and only logged.
                    if (entry.Text.Length > 3)
                    {
                        // Resets whichever frame and fill show alert colours, checking the
                        // username pair first, then gives normal colours to the entry that raised
                        // the event.
                        if (LoginFill.BackgroundColor == App.ColorDictionary[AppColor.AlertLight])
                        {
                            LoginFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                            LoginFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
                        }
                        else if (PasswordFill.BackgroundColor == App.ColorDictionary[AppColor.AlertLight])
                        {
                            PasswordFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                            PasswordFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
                        }
                        
                        entry.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
                        entry.TextColor = App.ColorDictionary[AppColor.TextPrimary];

                        IsBusy = false;
                        // Clearing the flag stops these checks until the next failed sign-in.
                        failedValidation = false;
                    }
                }

                catch (Exception exp)
                {
                    Console.WriteLine("Exception caught: {0}", exp);
                }
            }
        }

        async void DevSignInButton(object sender, EventArgs e)
        {
            // Sends a local notification through App.LocalNotification and performs no sign-in.
            App.LocalNotification.SendLocalNotification();
        }

        void ServerSignInError(int errorCode)
        {
            switch (errorCode)
            {
                case (int)ErrorCode.UsernameNotValid:
                    break;
                case (int)ErrorCode.PasswordNotValid:
                    break;
                case (int)ErrorCode.NoNotifications:
                default:
                    break;
            }
        }

        async void NeedHelpButton(object sender, EventArgs e)
        {
            // Navigation is refused while a sign-in is marked busy.
            if (IsBusy)
            {
                return;
            }

            if (this._isRunning)
            {
                return;
            }

            // The flag is cleared only after PushAsync completes, so a double tap cannot push two
            // help pages.
            this._isRunning = true;
            await Navigation.PushAsync(new LoginHelpPage());
            this._isRunning = false;
        }

        async void TermsOfUseButton(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            if (this._isRunning)
            {
                return;
            }

            // Shares _isRunning with NeedHelpButton, so a help push in progress also blocks this
            // one.
            this._isRunning = true;
            await Navigation.PushAsync(new TermsOfUsePage());
            this._isRunning = false;
        }

        void PermissionsButton(object sender, EventArgs e)
        {
            // Builds a card with fixed text and sets its layout bounds here, instead of going
            // through DrawNotificationCard as the sign-in paths do.
            NotificationCardView notyCard = CreateNotificationCard("My Notification Card", "Notification Card Description", "Dismiss", "", "");
            this.notificationCard = notyCard.overlay;

            // Set card layout flags and bounds
            AbsoluteLayout.SetLayoutFlags(notyCard.card, AbsoluteLayoutFlags.PositionProportional);
            // PositionProportional makes x 0.5 centre the card horizontally and y 0 place it at
            // the top. Width and height stay absolute, taken from _notyWidth and _notyHeight.
            AbsoluteLayout.SetLayoutBounds(notyCard.card, new Rectangle(0.5, 0, this._notyWidth, this._notyHeight));

            // Set overlay layout flags and bounds              
            AbsoluteLayout.SetLayoutFlags(notyCard.overlay, AbsoluteLayoutFlags.All);
            // All flags with bounds of 0, 0, 1, 1 stretch the overlay over the whole layout.
            AbsoluteLayout.SetLayoutBounds(notyCard.overlay, new Rectangle(0, 0, 1, 1));

            // Add clickable button
            notyCard.button1.Clicked += CardButton1Clicked;

            // Render the notification card
            PageLayout.Children.Add(this.notificationCard);
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            // Vertical display
            if (this.Height > this.Width)
            {
                // In portrait a width over 500 gets a fixed 340-unit login column that is centred;
                // for example, 768 is centred and 411 fills the screen.
                AutoAdjustStack.Orientation = StackOrientation.Vertical;
                AutoAdjustStack.HorizontalOptions = LayoutOptions.FillAndExpand;

                if (this.Width > 500)
                {
                    LoginLayout.WidthRequest = 340;
                    LoginLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
                }
                else
                {
                    // A WidthRequest of -1 clears the fixed width so the column fills the screen.
                    LoginLayout.WidthRequest = -1;
                    LoginLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                }
            }
            else // Horizontal display
            {
                // In landscape the stack is horizontal and the 340-unit login column sits at its
                // end.
                AutoAdjustStack.Orientation = StackOrientation.Horizontal;
                AutoAdjustStack.HorizontalOptions = LayoutOptions.Center;
                LoginLayout.WidthRequest = 340;
                LoginLayout.HorizontalOptions = LayoutOptions.End;
            }
        }

        void CardButton1Clicked(object sender, System.EventArgs e)
        {
            // The null check makes a second click do nothing. Clearing the field lets the next
            // card be added without an earlier one to remove.
            if (this.notificationCard != null)
            {
                // Remove notification card
                PageLayout.Children.Remove(notificationCard);
                this.notificationCard = null;

                // Enable sign in button again
                ButtonSignIn.IsEnabled = true;
            }
        }
    }
}
