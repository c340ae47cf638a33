/*
 * Lets the user enter a temporary PIN and continue to the password reset step. The constructor
 * gives the view model the supplied identity, works out notification sizes from the main page, and
 * puts a title bar with a disabled CONTINUE button ahead of the XAML-defined children. Typing
 * enables the button at six characters and clears any red alert styling. Pressing it with an empty
 * PIN shows a dismissable error card and alert colors. Otherwise it builds a password-change
 * request from the PIN, pushes the reset page and drops this page from the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaTor.Resources;
using MilaTor.ViewModels;
using MilaTor.Scripts;
using Xamarin.Essentials;
using TrainingSystem.Domain.Models;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginEnterPinPage : ExtendedContentPage
    {
        //Resources
        View notificationCard;
        LoginEnterPinViewModel _viewModel;
        private AuthUserRedactedIdentity _authUserRedactedIdentity;
        /// <summary>
        /// Creates an empty identity on first read; the constructor's identity goes only to the
        /// view model and is not stored here.
        /// </summary>
        public AuthUserRedactedIdentity AuthUserRedactedIdentity
        {
            get
            {
                if (_authUserRedactedIdentity == null)
                {
                    _authUserRedactedIdentity = new AuthUserRedactedIdentity();
                }
                return _authUserRedactedIdentity;
            }
        }
        TextButtonTitleView newView;
        double _height;
        double _width;

        double _notyHeight;
        double _notyWidth;
        bool isSmallDevice;
        string debugTempPin;

        public LoginEnterPinPage(bool isEmailCode, AuthUserRedactedIdentity authUserRedactedIdentity)
        {
            // Debug Temporary PIN set here!
            debugTempPin = "12345";

            InitializeComponent();
            BindingContext = _viewModel = new LoginEnterPinViewModel(authUserRedactedIdentity);
            NavigationPage.SetHasNavigationBar(this, false);

            _height = Application.Current.MainPage.Height;
            _width = Application.Current.MainPage.Width;
            // Example: a main page 900 high and 400 wide gives a notification height of 200 and a
            // width of 390.
            _notyHeight = _height / 4.5;
            _notyWidth = _width * 0.975; //represents 97.5% of the width
            // MainDisplayInfo.Height is in physical pixels, so the threshold applies to the raw
            // screen height rather than to the layout height read above.
            if (DeviceDisplay.MainDisplayInfo.Height < 900)
            {
                isSmallDevice = true;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                PinEntry.Margin = 10;
            }


            // The children are copied before clearing so they can be re-added in their original
            // order after the title bar, which becomes the first child.
            var children = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();

            newView = TextButtonBackTitleView(Title, "CONTINUE");
            newView.textButton.Clicked += ContinueButtonClicked;
            // Stays disabled until OnTextChanged sees at least six characters.
            newView.textButton.IsEnabled = false;
            PageLayout.Children.Add(newView.view);

            foreach (var child in children)
            {
                PageLayout.Children.Add(child);
            }
            
            PageDetailLabel.Text = $"{"A temporary PIN has been sent to the"} {(isEmailCode ? "email address" : "phone number")} {"associated to the account provided. If you do not receive your temporary PIN, please check the Username or Email that you entered or contact your Coordinator."}";
        }

        void OnTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if(PinEntry.Text.Length >= 6)
            {
                newView.textButton.IsEnabled = true;    
            }

            // An AlertDark frame marks the error state set by ContinueButtonClicked, so the first
            // keystroke after an error restores the normal colors.
            if (PinFrame.BackgroundColor == App.ColorDictionary[AppColor.AlertDark])
            {
                PinFrame.BackgroundColor = App.ColorDictionary[AppColor.TextPrimary];
                PinFill.BackgroundColor = App.ColorDictionary[AppColor.ColorWhite];
                PinEntry.TextColor = App.ColorDictionary[AppColor.TextPrimary];
            }

        }

        private async void ContinueButtonClicked(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(PinEntry.Text))
            {
                // Any existing card is removed first so that repeated presses replace the overlay
                // instead of stacking it.
                if (notificationCard != null)
                {
                    FullLayout.Children.Remove(notificationCard);
                }
                notificationCard = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Error, NotificationMessage.ValidationError("pin number"), "Dismiss", CardButton1Clicked).overlay;
                FullLayout.Children.Add(notificationCard);
                PinFrame.BackgroundColor = App.ColorDictionary[AppColor.AlertDark];
                PinFill.BackgroundColor = App.ColorDictionary[AppColor.AlertLight];
                PinEntry.Placeholder = "";
                PinEntry.PlaceholderColor = App.ColorDictionary[AppColor.AlertDark];
                PinEntry.TextColor = App.ColorDictionary[AppColor.AlertDark];
            }
            else
            {
                if (notificationCard != null)
                {
                    FullLayout.Children.Remove(notificationCard);
                }

                // The request is kept on the view model as well as passed to the next page.
                _viewModel.ChangePasswordRequest = _viewModel.BuildPasswordRequest(PinEntry.Text);
                await Navigation.PushAsync(new LoginResetPasswordPage(_viewModel.ChangePasswordRequest));
                // The page is removed after the push, so going back from the reset page skips the
                // PIN entry.
                Navigation.RemovePage(this);
            }
        }

        private void CardButton1Clicked(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                // Clearing the reference stops later handlers from removing a card that is already
                // gone.
                notificationCard = null;
            }
        }
    }
}
