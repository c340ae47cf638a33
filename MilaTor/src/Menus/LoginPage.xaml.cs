/*
 * Builds the login screen in code. A full-page absolute layout overlays a centered column (logo,
 * title, credential entries, sign-in button and help links) and a bottom-aligned footer on the
 * same area. Colors are looked up by resource key, fonts by platform, and controls are wired to
 * the class's handlers.
 */
using Xamarin.Forms;
using MilaTor.Scripts;

namespace MilaTor.Menus
{
    public partial class LoginPage : ExtendedContentPage
    {
        private AbsoluteLayout PageLayout;
        private StackLayout AutoAdjustStack;
        private StackLayout StackLayout;
        private ContentView ContentView;
        private Image LogoImage;
        private Label BeldeTraLabel;
        private Label TrademarkLabel;
        private Label TrainingLabel;
        private Label LearningCenterLabel;
        private StackLayout LoginLayout;
        private ContentView LoginFrame;
        private ContentView LoginFill;
        private CustomEntry LoginEntry;
        private ContentView PasswordFrame;
        private ContentView PasswordFill;
        private CustomEntry PasswordEntry;
        private Button ButtonSignIn;
        private ExtendedLabel ForgotInfoLabel;
        private ExtendedLabel TermsOfUseLabel;
        private Label AppVersionLabel;
        private Label CopyrightLabel;

        private static Color ResourceColor(string key)
        {
            // Throws if the key is missing or its value isn't a Color, so every key used below
            // must exist in the application resources.
            return (Color)Application.Current.Resources[key];
        }

        private static string PlatformFont(string fontName)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return fontName;
                case Device.Android:
                    // Names both the bundled file and the family; for example, "Gotham-Bold"
                    // becomes "Fonts/Gotham-Bold.otf#Gotham-Bold".
                    return "Fonts/" + fontName + ".otf#" + fontName;
                default:
                    // Other platforms get null, which leaves the control's default font.
                    return null;
            }
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Title = "Login";
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            BackgroundColor = ResourceColor("ColorPrimary");

            var rootLayout = new StackLayout
            {
                BackgroundColor = ResourceColor("ColorPrimary")
            };

            PageLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            AutoAdjustStack = new StackLayout
            {
                BackgroundColor = ResourceColor("ColorTransparent"),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            AbsoluteLayout.SetLayoutFlags(AutoAdjustStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(AutoAdjustStack, new Rectangle(0, 0, 1, 1));

            // Logo and title
            StackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10),
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };

            LogoImage = new Image
            {
                Source = "trainingCenter_icon",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 125
            };

            ContentView = new ContentView
            {
                BackgroundColor = ResourceColor("ColorTransparent"),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10),
                Content = LogoImage
            };
            StackLayout.Children.Add(ContentView);

            var titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0
            };

            BeldeTraLabel = new Label
            {
                Text = "Sample Publisher",
                TextColor = ResourceColor("TextLight"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20,
                LineBreakMode = LineBreakMode.NoWrap,
                FontFamily = PlatformFont("Gotham-Light")
            };
            titleLayout.Children.Add(BeldeTraLabel);

            TrademarkLabel = new Label
            {
                Text = "®",
                TextColor = ResourceColor("TextLight"),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 14,
                FontFamily = PlatformFont("Gotham-Light")
            };
            titleLayout.Children.Add(TrademarkLabel);

            TrainingLabel = new Label
            {
                Text = "Training",
                TextColor = ResourceColor("TextLight"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 20,
                LineBreakMode = LineBreakMode.NoWrap,
                FontFamily = PlatformFont("Gotham-Bold")
            };
            titleLayout.Children.Add(TrainingLabel);
            StackLayout.Children.Add(titleLayout);

            LearningCenterLabel = new Label
            {
                Text = "Learning Center",
                TextColor = ResourceColor("TextLight"),
                FontSize = 28,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                FontFamily = PlatformFont("Gotham-Light")
            };
            StackLayout.Children.Add(LearningCenterLabel);
            AutoAdjustStack.Children.Add(StackLayout);

            // Sign-in form
            LoginLayout = new StackLayout
            {
                BackgroundColor = ResourceColor("ColorTransparent"),
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = -1,
                Padding = new Thickness(0)
            };

            var usernameLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 10)
            };

            usernameLayout.Children.Add(new Label
            {
                Text = "Username",
                TextColor = ResourceColor("TextLight"),
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(20, 0),
                FontSize = 16,
                FontFamily = PlatformFont("Gotham-Book")
            });

            LoginEntry = new CustomEntry
            {
                BackgroundColor = ResourceColor("ColorTransparent"),
                Placeholder = "",
                Keyboard = Keyboard.Text,
                PlaceholderColor = ResourceColor("TextTertiary"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0),
                FontFamily = PlatformFont("Gotham-Book")
            };
            LoginEntry.TextChanged += OnTextChanged;

            LoginFill = new ContentView
            {
                BackgroundColor = ResourceColor("ColorWhite"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2),
                Content = LoginEntry
            };

            LoginFrame = new ContentView
            {
                BackgroundColor = ResourceColor("TextPrimary"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0),
                Content = LoginFill
            };
            usernameLayout.Children.Add(LoginFrame);
            LoginLayout.Children.Add(usernameLayout);

            var passwordLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            passwordLayout.Children.Add(new Label
            {
                Text = "Password",
                TextColor = ResourceColor("TextLight"),
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(20, 0),
                FontSize = 16,
                FontFamily = PlatformFont("Gotham-Book")
            });

            PasswordEntry = new CustomEntry
            {
                BackgroundColor = ResourceColor("ColorTransparent"),
                Placeholder = "",
                IsPassword = true,
                PlaceholderColor = ResourceColor("TextTertiary"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0),
                FontFamily = PlatformFont("Gotham-Book")
            };
            PasswordEntry.TextChanged += OnTextChanged;

            PasswordFill = new ContentView
            {
                BackgroundColor = ResourceColor("ColorWhite"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2),
                Content = PasswordEntry
            };

            PasswordFrame = new ContentView
            {
                BackgroundColor = ResourceColor("TextPrimary"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0),
                Content = PasswordFill
            };
            passwordLayout.Children.Add(PasswordFrame);
            LoginLayout.Children.Add(passwordLayout);

            var buttonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            ButtonSignIn = new Button
            {
                BackgroundColor = ResourceColor("ColorAccent"),
                Text = "SIGN IN",
                TextColor = ResourceColor("TextLight"),
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 125,
                Margin = new Thickness(0, 15, 0, 5),
                FontFamily = PlatformFont("Gotham-Bold")
            };
            ButtonSignIn.Clicked += SignInButton;
            buttonLayout.Children.Add(ButtonSignIn);

            var devSignInButton = new Button
            {
                BackgroundColor = ResourceColor("ColorAccent"),
                Text = "DEV SIGN IN",
                TextColor = ResourceColor("TextLight"),
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 125,
                Margin = new Thickness(0, 15, 0, 5),
                IsVisible = false,
                IsEnabled = false,
                FontFamily = PlatformFont("Gotham-Bold")
            };
            devSignInButton.Clicked += DevSignInButton;
            buttonLayout.Children.Add(devSignInButton);
            LoginLayout.Children.Add(buttonLayout);

            ForgotInfoLabel = new ExtendedLabel
            {
                Text = "Forgot Username / Password?",
                TextColor = ResourceColor("ColorAccent"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextDecorations = TextDecorations.Underline,
                Margin = new Thickness(0, 5),
                FontFamily = PlatformFont("Gotham-Bold")
            };
            ForgotInfoLabel.Clicked += NeedHelpButton;
            LoginLayout.Children.Add(ForgotInfoLabel);

            TermsOfUseLabel = new ExtendedLabel
            {
                Text = "Terms of Use",
                TextColor = ResourceColor("ColorAccent"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextDecorations = TextDecorations.Underline,
                Margin = new Thickness(0, 5, 0, 0),
                FontFamily = PlatformFont("Gotham-Bold")
            };
            TermsOfUseLabel.Clicked += TermsOfUseButton;
            LoginLayout.Children.Add(TermsOfUseLabel);

            var testNotificationButton = new Button
            {
                BackgroundColor = ResourceColor("ColorAccent"),
                Text = "Test Notification",
                TextColor = ResourceColor("TextLight"),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                IsEnabled = false
            };
            testNotificationButton.Clicked += PermissionsButton;
            LoginLayout.Children.Add(testNotificationButton);

            AutoAdjustStack.Children.Add(LoginLayout);
            PageLayout.Children.Add(AutoAdjustStack);

            // Footer
            var footerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Vertical,
                Spacing = 6,
                Margin = new Thickness(10)
            };
            AbsoluteLayout.SetLayoutFlags(footerLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(footerLayout, new Rectangle(0, 0, 1, 1));

            AppVersionLabel = new Label
            {
                Text = "App Version X.XXX.X",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                TextColor = ResourceColor("TextLight"),
                Margin = new Thickness(0),
                FontSize = 14,
                FontFamily = PlatformFont("Gotham-Book")
            };
            footerLayout.Children.Add(AppVersionLabel);

            CopyrightLabel = new Label
            {
                Text = "Copyright 2020 Sample Publisher, Inc.",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                TextColor = ResourceColor("TextLight"),
                Margin = new Thickness(0),
                FontSize = 14,
                FontFamily = PlatformFont("Gotham-Book")
            };
            footerLayout.Children.Add(CopyrightLabel);

            PageLayout.Children.Add(footerLayout);
            rootLayout.Children.Add(PageLayout);

            Content = rootLayout;
        }
    }
}
