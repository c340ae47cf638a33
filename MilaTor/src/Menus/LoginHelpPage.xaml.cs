/*
 * Builds a login help page that puts a back-title view above the XAML-defined children and fills a
 * label with formatted help text whose underlined spans open the phone dialer or mail client when
 * tapped. Tapped spans pass their URL through OnClick into OpenLink. On iOS, OpenLink first asks a
 * platform service whether the URL can be opened, then hands it to the system. When either step
 * fails, an overlay card is added to FullLayout and kept in notificationCard until its button
 * removes it. ForgotUsername and ForgotPassword share the _isRunning flag, so only one navigation
 * push runs at a time.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaTor.Scripts;
using System.Windows.Input;
using System.Collections.Generic;
using TrainingSystem.Domain.Client;
using TrainingSystem.Domain.Services.User;
using Common.Notification;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginHelpPage : ExtendedContentPage
    {

        /// <summary>
        /// Holds the overlay currently on screen so CardButton1Clicked can remove it; null while no
        /// card is shown.
        /// </summary>
        View notificationCard;
        /// <summary>
        /// Built once in the constructor and assigned to techSupportText again on every size
        /// change.
        /// </summary>
        FormattedString helpString = new FormattedString();
        private double _height;
        private double _width;
        private double _notyHeight;
        private double _notyWidth;
        private bool _isRunning;


        public LoginHelpPage()
        {
            InitializeComponent();
            BindingContext = this;
            // The next line requires MainPage to be a NavigationPage, because the as-cast yields
            // null otherwise and setting BarTextColor then throws.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            (Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.NavigationPage).BarTextColor = Color.Black;
            _height = Xamarin.Forms.Application.Current.MainPage.Height;
            _width = Xamarin.Forms.Application.Current.MainPage.Width;
            // Card size comes from the main page size read above; for example, a page 800 high and
            // 400 wide gives a card about 177.8 high and 390 wide.
            _notyHeight = _height / 4.5;
            _notyWidth = _width * 0.975;

            // Copies the XAML children out before clearing them, so the title view can be added
            // first and the old views re-added after it in their original order.
            View[] oldViews = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();
            PageLayout.Children.Add(SimpleBackTitleView(Title));
            for (int index = 0; index < oldViews.Length; index++)
            {
                PageLayout.Children.Add(oldViews[index]);
            }
            helpString.Spans.Add(new Span
            {
                Text = "If you are still having problems using the Learning Center, please contact us at ",
                TextColor = App.ColorDictionary[AppColor.TextPrimary]
            });

            var phoneNumberLink = new Span
            {
                Text = "1-800-555-0100",
                TextColor = App.ColorDictionary[AppColor.ColorPrimaryLight],
                TextDecorations = TextDecorations.Underline
            };
            // Tapping this span sends its tel: parameter through OnClick to OpenLink, whose
            // substring check picks the calling message if opening fails.
            phoneNumberLink.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = OnClick,
                CommandParameter = "tel:1-800-555-0100"
            });

            helpString.Spans.Add(phoneNumberLink);

            helpString.Spans.Add(new Span
            {
                Text = " Monday through Friday from 7:00 am to 6:00 pm CST, or email us at ",
                TextColor = App.ColorDictionary[AppColor.TextPrimary]
            });

            var emailLink = new Span
            {
                Text = "support@helpdesk.example",
                TextColor = App.ColorDictionary[AppColor.ColorPrimaryLight],
                TextDecorations = TextDecorations.Underline
            };

            emailLink.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = OnClick,
                CommandParameter = "mailto:support@helpdesk.example"
            });

            helpString.Spans.Add(emailLink);


            helpString.Spans.Add(new Span
            {
                Text = " Fusce consequat quam ligula, accumsan eleifend ante consequat sit amet.",
                TextColor = App.ColorDictionary[AppColor.ColorTransparent]
            });


            techSupportText.FormattedText = helpString;
            // The handler does not rebuild helpString; it only assigns the same object to the
            // label again.
            SizeChanged += OnSizeChanged;
        }
        /// <summary>
        /// Restores the white bar text that the constructor changed to black, then lets the base
        /// class decide whether the back press is handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.NavigationPage).BarTextColor = Color.White;
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Each read creates a new Command wrapping OpenLink, so the two tap recognizers hold
        /// separate instances.
        /// </summary>
        public ICommand OnClick { get { return new Command<string>(OpenLink); } }
        void OpenLink(string url)
        {
            // Only iOS runs the CanOpenURL pre-check; other platforms go straight to OpenUri and
            // rely on the catch block.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                var can = DependencyService.Get<IUrlCheckInterface>().CanOpenURL(url);
                if (can == false)
                {
                    System.Console.WriteLine("Device Cannot Open That Url");
                    // The card is chosen by substring: "tel:" gets the calling message and
                    // "mailto:" gets the email message. Any other URL is only logged, and the
                    // method then returns without a card.
                    if (url.Contains("tel:"))
                    {
                        var notyViewLayout = CreateNotificationCard("Cannot call number", "This device is not able to call phone numbers.", "OK", "", "");
                        notificationCard = notyViewLayout.overlay;


                        // The card is centred horizontally at the top, with an absolute width and
                        // height taken from the fields. The overlay below uses All flags with
                        // 0,0,1,1, so it stretches over the whole FullLayout.
                        AbsoluteLayout.SetLayoutFlags(notyViewLayout.card, AbsoluteLayoutFlags.XProportional);
                        AbsoluteLayout.SetLayoutBounds(notyViewLayout.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));

                        AbsoluteLayout.SetLayoutFlags(notyViewLayout.overlay, AbsoluteLayoutFlags.All);
                        AbsoluteLayout.SetLayoutBounds(notyViewLayout.overlay, new Rectangle(0, 0, 1, 1));

                        // The card's first button is the only route that removes the overlay
                        // again.
                        notyViewLayout.button1.Clicked += CardButton1Clicked;

                        // notificationCard keeps just the latest overlay added here.
                        FullLayout.Children.Add(notificationCard);
                    }
                    else if (url.Contains("mailto:"))
                    {
                        var notyViewLayout = CreateNotificationCard("Cannot send email", "There is no email client available.", "OK", "", "");
                        notificationCard = notyViewLayout.overlay;


                        AbsoluteLayout.SetLayoutFlags(notyViewLayout.card, AbsoluteLayoutFlags.XProportional);
                        AbsoluteLayout.SetLayoutBounds(notyViewLayout.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));

                        AbsoluteLayout.SetLayoutFlags(notyViewLayout.overlay, AbsoluteLayoutFlags.All);
                        AbsoluteLayout.SetLayoutBounds(notyViewLayout.overlay, new Rectangle(0, 0, 1, 1));

                        notyViewLayout.button1.Clicked += CardButton1Clicked;

                        FullLayout.Children.Add(notificationCard);
                    }

                    // Returning here keeps an unopenable URL from reaching OpenUri.
                    return;
                }

                
            }
                // The Uri is parsed before the try, so only exceptions thrown by OpenUri reach the
                // card logic below.
                var uri = new Uri(url);
            try
            {
                Xamarin.Forms.Device.OpenUri(uri);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Uses the same substring choice and card layout as the iOS pre-check, but applies
                // it after OpenUri has thrown.
                if (url.Contains("tel:"))
                {
                    var notyViewLayout = CreateNotificationCard("Cannot call number", "This device is not able to call phone numbers.", "OK", "", "");
                    notificationCard = notyViewLayout.overlay;


                    AbsoluteLayout.SetLayoutFlags(notyViewLayout.card, AbsoluteLayoutFlags.XProportional);
                    AbsoluteLayout.SetLayoutBounds(notyViewLayout.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));

                    AbsoluteLayout.SetLayoutFlags(notyViewLayout.overlay, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(notyViewLayout.overlay, new Rectangle(0, 0, 1, 1));

                    notyViewLayout.button1.Clicked += CardButton1Clicked;

                    FullLayout.Children.Add(notificationCard);
                }
                else if (url.Contains("mailto:"))
                {
                    var notyViewLayout = CreateNotificationCard("Cannot send email", "There is no email client available.", "OK", "", "");
                    notificationCard = notyViewLayout.overlay;


                    AbsoluteLayout.SetLayoutFlags(notyViewLayout.card, AbsoluteLayoutFlags.XProportional);
                    AbsoluteLayout.SetLayoutBounds(notyViewLayout.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));

                    AbsoluteLayout.SetLayoutFlags(notyViewLayout.overlay, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(notyViewLayout.overlay, new Rectangle(0, 0, 1, 1));

                    notyViewLayout.button1.Clicked += CardButton1Clicked;

                    FullLayout.Children.Add(notificationCard);
                }

               
            }
          

        }

        /// <summary>
        /// _isRunning stays true until PushAsync completes, so repeated taps during the push return
        /// at the check.
        /// </summary>
        async void ForgotUsername(object sender, EventArgs e)
        {
            if (_isRunning == true)
                return;
            _isRunning = true;
            await Navigation.PushAsync(new LoginForgotUsernamePage());
            _isRunning = false;
        }

        /// <summary>
        /// Shares _isRunning with ForgotUsername, so neither page can be pushed while the other
        /// push is still pending.
        /// </summary>
        async void ForgotPassword(object sender, EventArgs e)
        {
            if (_isRunning == true)
                return;
            _isRunning = true;
            await Navigation.PushAsync(new LoginForgotPasswordPage());
            _isRunning = false;
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            techSupportText.FormattedText = helpString;


        }

        /// <summary>
        /// After the overlay is removed the field is null, so a later click finds nothing and does
        /// nothing.
        /// </summary>
        private void CardButton1Clicked(object sender, EventArgs e)
        {
            if (notificationCard != null)
            {
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }
        }
    }

}
