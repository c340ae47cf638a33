/*
 * Lets the user request their username by email address. The constructor creates the view model,
 * sizes the result card from the main page's dimensions, and puts a title bar first in the layout;
 * the title bar's "SEND NOW" button starts the submit. The submit handler blocks repeat presses
 * with _isRunning. It checks the email, the network and the server, asks the view model to send
 * the request, then shows a card with the outcome. notificationCard holds the overlay on screen;
 * every path removes the old one before adding a new one, and both card handlers remove it and
 * clear the field.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaTor.ViewModels;
using MilaTor.Scripts;
using Xamarin.Essentials;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using Common.Notification;
using MilaTor.Resources;
using System.Text.RegularExpressions;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginForgotUsernamePage : ExtendedContentPage
    {
        /// <summary>
        /// The overlay now in FullLayout, or null when no card is shown; the card handlers use it
        /// to find what to remove.
        /// </summary>
        View notificationCard;
        bool isSmallDevice = false;
        ForgotUNPWViewModel _viewModel;

        double _height, _width, _notyHeight, _notyWidth;

        /// <summary>
        /// Blocks a second submit while the async handler waits on the server check or the request;
        /// each path that ends the handler sets it back to false.
        /// </summary>
        bool _isRunning = false;

        public LoginForgotUsernamePage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ForgotUNPWViewModel();

            NavigationPage.SetHasNavigationBar(this, false);

            // MainDisplayInfo.Height is in physical pixels, not device-independent units.
            if (DeviceDisplay.MainDisplayInfo.Height < 900) { isSmallDevice = true; }

            //full height of view without bottom tab
            _height = Application.Current.MainPage.Height;
            _width = Application.Current.MainPage.Width;

            _notyHeight = _height / 4.5;
            _notyWidth = _width * 0.975;

            if (Device.RuntimePlatform == "iOS") { EmailEntry.Margin = new Thickness(10); }

            // The children are copied into an array before Clear so they survive it, then added
            // back in order after the title view, so the title ends up first.
            var parentChildren = PageLayout.Children.ToArray();

            PageLayout.Children.Clear();

            //add title button with action
            TextButtonTitleView view = TextButtonBackTitleView(Title, "SEND NOW");
            view.textButton.Clicked += SubmitButtonClicked;
            PageLayout.Children.Add(view.view);

            for (int i = 0; i < parentChildren.Length; i++)
            {
                PageLayout.Children.Add(parentChildren[i]);
            }
        }

        async void SubmitButtonClicked(object sender, EventArgs e) 
        {
            // Presses that arrive while a submit is running are ignored.
            if (_isRunning) return;
            _isRunning = true;
            //if email is blank
            if (string.IsNullOrEmpty(EmailEntry.Text))
            {
                // A blank entry only switches the field to alert colours; no card is shown and no
                // request is made.
                EmailEntry.Placeholder = "Please enter your email address";
                EmailFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                EmailEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                EmailEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
                _isRunning = false;
            }
            else
            {
                string tempTitle, errorMessage;
                //check if its a valid email
                bool isValidEmail = IsValidEmail(EmailEntry.Text);
                if (isValidEmail)
                {
                    // Wi-Fi counts as connected whatever NetworkAccess says; cellular also needs
                    // Essentials to report Internet access.
                    var connectionType = CrossConnectivity.Current.ConnectionTypes;
                    var accessType = Connectivity.NetworkAccess;

                    // Verify a network connection exists.
                    if (connectionType.Contains(ConnectionType.WiFi) ||
                        (connectionType.Contains(ConnectionType.Cellular)
                            && accessType == NetworkAccess.Internet))
                    {
                        // Check that the server is running
                        if (await IsServerReachableAndRunning())
                        {
                            //Configure the request params
                            _viewModel.Email = EmailEntry.Text;
                            _viewModel.MessageContext = NotificationConstants.MessageContextTypeEnum.ForgotUserName;

                            //Submit the username request
                            await _viewModel.ExecuteGetUsernameCommand();
                        }
                        else
                        {
                            // Something is wrong with the server. It probably went down.
                            if (notificationCard != null) { FullLayout.Children.Remove(notificationCard); }

                            // These connection cards get the layout's current size and no bounds
                            // here, unlike the result card below.
                            var card = DrawNotificationCard(
                                FullLayout.Height,
                                FullLayout.Width,
                                MilaTor.Resources.NotificationType.ConnectionError,
                                MilaTor.Resources.NotificationMessage.ServerConnection,
                                "Dismiss",
                                CardButton1Dismiss);

                            // The overlay is kept so CardButton1Dismiss can remove it later.
                            notificationCard = card.overlay;
                            FullLayout.Children.Add(notificationCard);
                            _isRunning = false;
                            return;
                        }
                    }
                    else
                    {
                        // We are not connected so warn the user.
                        if (notificationCard != null) { FullLayout.Children.Remove(notificationCard); }

                        var card = DrawNotificationCard(
                            FullLayout.Height,
                            FullLayout.Width,
                            MilaTor.Resources.NotificationType.Warning,
                            MilaTor.Resources.NotificationMessage.InternetConnection,
                            "Dismiss",
                            CardButton1Dismiss);

                        notificationCard = card.overlay;
                        FullLayout.Children.Add(notificationCard);
                        _isRunning = false;
                        return;
                    }
                    
                    // Reached only after the request was made; the offline and server-down paths
                    // above keep their connection card and return.
                    if (_viewModel.RequestSent)
                    {
                        // RequestSent is read after the awaited command, so it holds this
                        // request's outcome.
                        _isRunning = false;
                        //if request was correct
                        tempTitle = "Request Sent";
                        errorMessage = "Check your email for your login information.";
                        
                        //if user has data revert back to normal email state
                        EmailEntry.Placeholder = "";
                        EmailFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                        EmailEntry.PlaceholderColor = App.ColorDictionary[AppColor.TextTertiary];
                        EmailEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
                    }
                    else
                    {
                        _isRunning = false;
                        //if request fails
                        tempTitle = "Error";
                        errorMessage = "User was not found.";

                        //if user has no data enter red state
                        EmailEntry.Placeholder = "";
                        EmailFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                        EmailEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                        EmailEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
                    }
                }
                else
                {
                    _isRunning = false;
                    //if request was incorrect
                    tempTitle = "Error";
                    errorMessage = "That email is invalid.";

                    //if user has no data enter red state
                    EmailEntry.Placeholder = "";
                    EmailFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                    EmailEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                    EmailEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
                }

                //notification card
                if (notificationCard != null) { FullLayout.Children.Remove(notificationCard); }

                // The empty second and third labels go with a card where only button1 gets a
                // handler.
                var resultCard = CreateNotificationCard(tempTitle, errorMessage, "Dismiss", "", "");
                notificationCard = resultCard.overlay;
                // The card is centred at the top: x 0.5 and y 0 are proportional, while its width
                // and height are absolute values from _notyWidth and _notyHeight.
                AbsoluteLayout.SetLayoutFlags(resultCard.card, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(resultCard.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));

                AbsoluteLayout.SetLayoutFlags(resultCard.overlay, AbsoluteLayoutFlags.All);
                // With All flags and bounds 0,0,1,1 the overlay covers the whole layout.
                AbsoluteLayout.SetLayoutBounds(resultCard.overlay, new Rectangle(0, 0, 1, 1));

                // After a successful request the button leads back to the login page; after a
                // failure it only closes the card.
                if (_viewModel.RequestSent) 
                {
                    resultCard.button1.Clicked += CardButton1Success;
                }
                else 
                {
                    resultCard.button1.Clicked += CardButton1Dismiss;
                }
                
                FullLayout.Children.Add(notificationCard);
                _isRunning = false;
            }
        }

        bool IsValidEmail(string strIn)
        {
            return Regex.IsMatch(strIn, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }

        async void CardButton1Success(object sender, EventArgs e)
        {
            // The card is removed and the field cleared before the await, so a second tap finds
            // null and does not push a second login page.
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;

                await Navigation.PushAsync(new LoginPage());
            }
        }

        /// <summary>
        /// Closes the card without moving away from the page; used by both connection cards and by
        /// the card shown after a failed request.
        /// </summary>
        void CardButton1Dismiss(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }
        }
    }
}
