/*
 * Shows a technical support screen. A title bar is placed ahead of the XAML-declared children, and
 * a help paragraph is built with tappable phone and email spans. On first appearance a guide list
 * is fetched through the view model, and the fourth guide's URL is loaded into the web view.
 * Tapped spans and mailto navigations inside the web view both go through OpenLink. OpenLink
 * either hands the URI to the platform launcher or, when the link cannot be opened, lays a
 * notification card over FullLayout, which the card's button later removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using TrainingSystem.Domain.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Xamarin.Essentials;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechnicalSupportPage : ExtendedContentPage
    {
        /// <summary>
        /// Overlay of the notification card currently added to FullLayout, or null when no card is
        /// showing; CardButton1Clicked removes whatever this holds.
        /// </summary>
        View notificationCard;
        double _height;
        double _width;
        /// <summary>
        /// Notification card size in device-independent units, computed once in the constructor
        /// from the main page size.
        /// </summary>
        double _notyHeight;
        double _notyWidth;
        /// <summary>
        /// Stays null until a fetch returns a collection, so OnAppearing keeps trying on each
        /// appearance until then and never fetches again afterwards.
        /// </summary>
        GuideInfoCollectionReource guides { get; set; }
        AuthUser _user { get; set; }
        UserGuidesViewModel _viewModel;
        FormattedString helpString = new FormattedString();



        /// <summary>
        /// A null user leaves _user unset, but the view model is still constructed with whatever
        /// was passed.
        /// </summary>
        public TechnicalSupportPage(AuthUser user)
        {
            if (user != null)
            {
                _user = user;
            }
            InitializeComponent();
            BindingContext = this;
            BindingContext = _viewModel = new UserGuidesViewModel(user);
            NavigationPage.SetHasNavigationBar(this, false);

            // Example: a main page 1024 high and 768 wide gives a card about 227.6 high (1024 /
            // 4.5) and 748.8 wide (768 * 0.975).
            _height = Xamarin.Forms.Application.Current.MainPage.Height;
            _width = Xamarin.Forms.Application.Current.MainPage.Width;
            _notyHeight = _height / 4.5; //height of a standard height tablet popup
            _notyWidth = _width * 0.975; //To make sure popup appears on full screen, make it a little smaller than the width

            //Add Title view
            var children = PageLayout.Children.ToArray();
            // The children are copied before clearing, so the title view becomes the first child
            // while the XAML children keep their original order after it.
            PageLayout.Children.Clear();
            PageLayout.Children.Add(SimpleMenuTitleView(Title));
            foreach (Xamarin.Forms.View child in children)
            {
                PageLayout.Children.Add(child);
            }

            //Create formatted string for help and make the links
            helpString.Spans.Add(new Span() { Text = "If you are having problems with the app, please contact us at ", TextColor = App.ColorDictionary[AppColor.TextPrimary] });
            Span phone = new Span() { Text = "1-800-555-0199", TextColor = App.ColorDictionary[AppColor.ColorPrimaryLight], TextDecorations = TextDecorations.Underline };
            // Tapping sends the URI string to OpenLink through OnClick; the tel: or mailto: prefix
            // decides which failure card OpenLink shows.
            phone.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = OnClick,
                CommandParameter = "tel:1-800-555-0199"
            });
            helpString.Spans.Add(phone);
            helpString.Spans.Add(new Span() { Text = " Monday through Friday from 7:00 am to 6:00 pm CST, or email us at ", TextColor = App.ColorDictionary[AppColor.TextPrimary] });
            Span emailAddress = new Span() { Text = "support@helpdesk.example", TextColor = App.ColorDictionary[AppColor.ColorPrimaryLight], TextDecorations = TextDecorations.Underline };
            emailAddress.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = OnClick,
                CommandParameter = "mailto:support@helpdesk.example"
            });
            helpString.Spans.Add(emailAddress);
            helpString.Spans.Add(new Span() { Text = " Fusce consequat quam ligula, accumsan eleifend ante consequat sit amet.", TextColor = App.ColorDictionary[AppColor.ColorTransparent] });
            // The same FormattedString instance is assigned again in OnSizeChanged.
            techSupportText.FormattedText = helpString;

            //Hook up size changed event for orientation changes & rotation
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Runs on every appearance, but only fetches while guides is null and a cellular or WiFi
        /// connection exists or Xamarin.Essentials reports internet access.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (guides == null)
            {
                if (
                CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular) ||
                    CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi) ||
                    Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The fetch runs on a pool thread and assigns guides there; the continuation
                    // below reads guides only after this task has finished.
                    Task task = Task.Run(async () => guides = await _viewModel.GetUserGuides());
                    await task.ContinueWith((t) =>
                    {
                        if (task.IsCompleted)
                        {
                            if (guides != null)
                            {
                                // Index 3 is read, so at least four guides are needed; with three
                                // or fewer, the web view is left without a source.
                                if (guides.Items.Count > 3)
                                {
                                    GuideInfoReource[] userGuides = guides.Items.ToArray();

                                    string url = userGuides[3].Url;

                                    // The continuation runs off the main thread, so the web view's
                                    // source and event are set on the main thread instead.
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        webView.Source = url;
                                        // Because guides stays non-null after a successful fetch,
                                        // this handler is subscribed at most once per page
                                        // instance.
                                        webView.Navigating += Webview_Navigating;
                                    });
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Each read creates a new Command; each span captures its own instance when the
        /// constructor runs.
        /// </summary>
        public System.Windows.Input.ICommand OnClick => new Command<string>(OpenLink);



        private void Webview_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // A mailto link inside the loaded page is passed to the external email handler and the
            // web view's own navigation is cancelled; every other URL loads in the web view as
            // usual.
            if (e.Url.Contains("mailto:"))
            {
                OpenLink(e.Url);
                e.Cancel = true;
            }
        }

        private void OpenLink(string url)
        {
            // On iOS a dependency service is asked first whether the URL can be opened; on other
            // platforms the launcher below is tried directly.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS" && !DependencyService.Get<IUrlCheckInterface>().CanOpenURL(url))
            {
                Console.WriteLine("Device Cannot Open That Url");

                if (url.Contains("tel:"))
                {
                    // The card is centred horizontally at the top with the absolute size from the
                    // constructor, and the overlay spans the whole layout (0, 0, 1, 1). The OK
                    // button closes it. A URL with neither prefix only writes the console line.
                    NotificationCardView card = CreateNotificationCard("Cannot call number", "This device is not able to call phone numbers.", "OK", "", "");
                    notificationCard = card.overlay;
                    AbsoluteLayout.SetLayoutFlags(card.card, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
                    AbsoluteLayout.SetLayoutBounds(card.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));
                    AbsoluteLayout.SetLayoutFlags(card.overlay, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(card.overlay, new Rectangle(0, 0, 1, 1));
                    card.button1.Clicked += CardButton1Clicked;
                    FullLayout.Children.Add(notificationCard);
                }
                else if (url.Contains("mailto:"))
                {
                    NotificationCardView card = CreateNotificationCard("Cannot send email", "There is no email client available.", "OK", "", "");
                    notificationCard = card.overlay;
                    AbsoluteLayout.SetLayoutFlags(card.card, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
                    AbsoluteLayout.SetLayoutBounds(card.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));
                    AbsoluteLayout.SetLayoutFlags(card.overlay, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(card.overlay, new Rectangle(0, 0, 1, 1));
                    card.button1.Clicked += CardButton1Clicked;
                    FullLayout.Children.Add(notificationCard);
                }
            }
            else
            {
                var uri = new Uri(url);

                try
                {
                    // If this call throws, the catch shows the same tel: or mailto: cards as the
                    // iOS branch above.
                    Xamarin.Essentials.Launcher.OpenAsync(url);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    if (url.Contains("tel:"))
                    {
                        NotificationCardView card = CreateNotificationCard("Cannot call number", "This device is not able to call phone numbers.", "OK", "", "");
                        notificationCard = card.overlay;
                        AbsoluteLayout.SetLayoutFlags(card.card, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
                        AbsoluteLayout.SetLayoutBounds(card.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));
                        AbsoluteLayout.SetLayoutFlags(card.overlay, AbsoluteLayoutFlags.All);
                        AbsoluteLayout.SetLayoutBounds(card.overlay, new Rectangle(0, 0, 1, 1));
                        card.button1.Clicked += CardButton1Clicked;
                        FullLayout.Children.Add(notificationCard);
                    }
                    else if (url.Contains("mailto:"))
                    {
                        NotificationCardView card = CreateNotificationCard("Cannot send email", "There is no email client available.", "OK", "", "");
                        notificationCard = card.overlay;
                        AbsoluteLayout.SetLayoutFlags(card.card, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
                        AbsoluteLayout.SetLayoutBounds(card.card, new Rectangle(0.5, 0, _notyWidth, _notyHeight));
                        AbsoluteLayout.SetLayoutFlags(card.overlay, AbsoluteLayoutFlags.All);
                        AbsoluteLayout.SetLayoutBounds(card.overlay, new Rectangle(0, 0, 1, 1));
                        card.button1.Clicked += CardButton1Clicked;
                        FullLayout.Children.Add(notificationCard);
                    }
                }
            }
        }

        /// <summary>
        /// Reassigning the formatted text after a rotation or resize makes the label apply it again
        /// with the new width.
        /// </summary>
        void OnSizeChanged(object sender, EventArgs e)
        {
            techSupportText.FormattedText = helpString;
        }

        void CardButton1Clicked(object sender, EventArgs e)
        {
            //Close the notification card to expose the page
            if (notificationCard != null)
            {
                // Clearing the field after removal makes further clicks do nothing until OpenLink
                // adds another card.
                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // With more than one page on the stack, this pops the page itself and returns true, so
            // the platform does not pop a second page. On the root page it returns true as well,
            // which marks the back press as handled.
            if (Navigation.NavigationStack.Count > 1)
            {
                // The pop is not awaited, so true is returned before the page has been removed.
                Navigation.PopAsync();
                return true;
            }
            return true;

        }
    }

}
