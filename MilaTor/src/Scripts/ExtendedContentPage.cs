/*
 * Builds the header bars and notification cards that derived pages place on screen, and connects
 * their menu and back buttons to the application's MainPage. Every title view is a zero-spacing
 * vertical stack: a fresh BeldeTraHeader strip on top, then a primary-coloured horizontal row that
 * starts with a menu or back ImageButton from CreateMenuButton or CreateBackButton. Those buttons
 * call SendMenuButtonCall or SendBackButtonCall, which act only when MainPage has the exact
 * expected type and otherwise just log. Title views with extra controls return wrapper objects
 * holding the layout and those controls, so the caller can attach Clicked handlers and switch
 * visibility later. CreateNotificationCard builds a card inside a translucent overlay;
 * DrawNotificationCard wires its handlers and gives it AbsoluteLayout bounds scaled from a height
 * and width the caller passes in. The page can also store an exception message on App and check
 * whether a remote host can be reached.
 */
using MilaTor.Helpers;
using MilaTor.Menus;
using MilaTor.Resources;
using Plugin.Connectivity;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MilaTor.Scripts {
    /// <summary>
    /// Base ContentPage whose public builders return new view trees on every call, so one result
    /// can be given to only one parent.
    /// </summary>
    public class ExtendedContentPage : ContentPage {
        /// <summary>
        /// Has the EventHandler signature so it can be attached to Clicked, as CreateBackButton
        /// does. The type test uses GetType() == typeof(...), so a subclass of MainPage or
        /// NavigationPage falls through to the log-only branch.
        /// </summary>
        public void SendBackButtonCall(object sender, EventArgs e) {
            // SendBackButtonPressed runs the page's own back-button handling, as a hardware back
            // press would.
            if (Application.Current.MainPage.GetType() == typeof(MainPage)) {
                (Application.Current.MainPage as MainPage).SendBackButtonPressed();
            } else if (Application.Current.MainPage.GetType() == typeof(NavigationPage)) {
                (Application.Current.MainPage as NavigationPage).SendBackButtonPressed();
            } else {
                // No exception is thrown; the tap is silently ignored apart from this console
                // line.
                Console.WriteLine("App Main Page is not the right Object");
            }
        }
        /// <summary>
        /// Flips MainPage.IsPresented, so two taps in a row restore the first state. Only an exact
        /// MainPage instance is handled; a NavigationPage root, which the back handler accepts,
        /// only logs here.
        /// </summary>
        public void SendMenuButtonCall(object sender, EventArgs e) {
            if (Application.Current.MainPage.GetType() == typeof(MainPage)) {
                (Application.Current.MainPage as MainPage).IsPresented = !(Application.Current.MainPage as MainPage).IsPresented;
            } else {
                // Nothing is toggled in this branch; the tap has no visible effect.
                Console.WriteLine("Failed to get Main Page");
            }
        }
        /// <summary>
        /// Returns header strip plus a row holding the menu button and a bold 18-point title. The
        /// title label uses Start instead of StartAndExpand because nothing follows it in the row.
        /// </summary>
        public View SimpleMenuTitleView(string title) {
            // Spacing 0 makes the header strip and the title row touch with no gap.
            StackLayout wrapperLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            // Added first so the header sits above the coloured title row.
            wrapperLayout.Children.Add(BeldeTraHeader());

            // Thickness(15, 8, 10, 8) is left 15, top 8, right 10, bottom 8.
            StackLayout titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary],
                Padding = new Thickness(15, 8, 10, 8),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The button comes before the label, so it is the leftmost item. Its Clicked is
            // already wired to SendMenuButtonCall.
            titleLayout.Children.Add(CreateMenuButton());
            // iOS takes the bare font name; other platforms take the bundled asset path with the
            // family name after '#'.
            titleLayout.Children.Add(new Label {
                Text = title,
                TextColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center
            });
            
            // The row is added after the header, so it is the second child of the wrapper.
            wrapperLayout.Children.Add(titleLayout);
            return wrapperLayout;
        }
        /// <summary>
        /// Same structure as SimpleMenuTitleView, but with the back button and symmetric padding.
        /// Thickness(5, 8) means 5 left and right, 8 top and bottom.
        /// </summary>
        public View SimpleBackTitleView(string title) {
            StackLayout wrapperLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            wrapperLayout.Children.Add(BeldeTraHeader());

            StackLayout titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary],
                Padding = new Thickness(5, 8),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Wired to SendBackButtonCall, which needs MainPage to be exactly a MainPage or a
            // NavigationPage.
            titleLayout.Children.Add(CreateBackButton());
            titleLayout.Children.Add(new Label {
                Text = title,
                TextColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center
            });

            wrapperLayout.Children.Add(titleLayout);
            return wrapperLayout;
        }
        /// <summary>
        /// Title row with the menu button followed by a graphic in place of text. It takes no
        /// parameters, so every caller gets the same bar.
        /// </summary>
        public View SimpleImageTitleView() {
            StackLayout wrapperLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            wrapperLayout.Children.Add(BeldeTraHeader());

            StackLayout titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary],
                Padding = new Thickness(15, 8, 10, 8),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            titleLayout.Children.Add(CreateMenuButton());
            // The 5-unit left margin adds to the menu button's own 10-unit right margin, leaving
            // 15 units between button and graphic.
            AbsoluteLayout titleBar = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5, 0, 0, 0) };
            // With HeightProportional only, the bounds (0, 0, 310, 1) give an absolute width of
            // 310 units at the left edge, and a height equal to 1 × the AbsoluteLayout's height,
            // that is its full height.
            titleBar.Children.Add(new ContentView {
                Content = new Image { Source = "beldetra_train_graphic", HeightRequest = 40 }
            }, new Rectangle(0, 0, 310, 1), AbsoluteLayoutFlags.HeightProportional);

            // The AbsoluteLayout expands to fill the rest of the row after the menu button.
            titleLayout.Children.Add(titleBar);
            wrapperLayout.Children.Add(titleLayout);
            return wrapperLayout;
        }
        /// <summary>
        /// Menu-button title row with a text button at the right end. The result wraps the layout
        /// and the button so the caller can attach a Clicked handler, since none is set here.
        /// </summary>
        public TextButtonTitleView TextButtonMenuTitleView(string title, string buttonText) {
            StackLayout wrapperLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            wrapperLayout.Children.Add(BeldeTraHeader());

            // Vertical padding is 6 instead of the 8 used by the simple views, leaving room for
            // the 44-unit button.
            StackLayout titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary],
                Padding = new Thickness(15, 6, 10, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };


            titleLayout.Children.Add(CreateMenuButton());
            // StartAndExpand makes the label take the leftover width, which pushes the button to
            // the row's end.
            titleLayout.Children.Add(new Label {
                Text = title,
                TextColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center
            });
            // buttonText must not be null, because ToUpper is called on it; the upper-casing
            // follows the current culture.
            Button TitleButton = new Button {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 44,
                Text = buttonText.ToUpper(),
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                TextColor = App.ColorDictionary[AppColor.ColorAccent],
                FontSize = 20,
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent]
            };
            titleLayout.Children.Add(TitleButton);

            wrapperLayout.Children.Add(titleLayout);
            // The wrapper is returned as the View, and the button is kept so the caller can reach
            // it.
            return new TextButtonTitleView(wrapperLayout, TitleButton);
        }
        /// <summary>
        /// Back-button version of TextButtonMenuTitleView, with padding Thickness(10, 6), that is
        /// 10 left and right and 6 top and bottom.
        /// </summary>
        public TextButtonTitleView TextButtonBackTitleView(string title, string buttonText) {
            StackLayout wrapperLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            wrapperLayout.Children.Add(BeldeTraHeader());

            StackLayout titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary],
                Padding = new Thickness(10, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            
            // Back arrow first; title and text button follow, as in the menu version.
            titleLayout.Children.Add(CreateBackButton());
            titleLayout.Children.Add(new Label {
                Text = title,
                TextColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center
            });
            // Same text-button setup as the menu variant; buttonText must not be null.
            Button TitleButton = new Button {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 44,
                Text = buttonText.ToUpper(),
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                TextColor = App.ColorDictionary[AppColor.ColorAccent],
                FontSize = 20,
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent]
            };
            titleLayout.Children.Add(TitleButton);

            wrapperLayout.Children.Add(titleLayout);
            // The caller wires the returned button; only the back button has a handler so far.
            return new TextButtonTitleView(wrapperLayout, TitleButton);
        }
        /// <summary>
        /// Menu-button title row whose right-hand button shows an image instead of text. The
        /// buttonImage string becomes the button's ImageSource through the implicit string
        /// conversion.
        /// </summary>
        public ImageButtonTitleView ImageButtonMenuTitleView(string title, string buttonImage) {
            StackLayout wrapperLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            wrapperLayout.Children.Add(BeldeTraHeader());

            StackLayout titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary],
                Padding = new Thickness(15, 6, 10, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };


            titleLayout.Children.Add(CreateMenuButton());
            titleLayout.Children.Add(new Label {
                Text = title,
                TextColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center
            });
            // No Text is set, so the button shows only the image named by buttonImage.
            Button TitleButton = new Button {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 44,
                ImageSource = buttonImage,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent]
            };
            titleLayout.Children.Add(TitleButton);

            wrapperLayout.Children.Add(titleLayout);
            // Returned as an ImageButtonTitleView so the caller can attach the button's handlers.
            return new ImageButtonTitleView(wrapperLayout, TitleButton);
        }
        /// <summary>
        /// Menu-button title row whose right side is an AbsoluteLayout with four overlapping
        /// children: title, kebob image button, text button and card. Only the title and kebob
        /// start visible; the caller switches the others through the returned CardButtonTitleView.
        /// </summary>
        public CardButtonTitleView CardButtonMenuTitleView(string title, string buttonText, string cardText) {
            StackLayout wrapperLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            wrapperLayout.Children.Add(BeldeTraHeader());

            StackLayout titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary],
                Padding = new Thickness(15, 6, 10, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleLayout.Children.Add(CreateMenuButton());

            // Transparent and FillAndExpand, so it takes all row width after the menu button and
            // shows the row colour beneath.
            AbsoluteLayout labelLayout = new AbsoluteLayout {
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Label Title = new Label {
                Text = title,
                TextColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center
            };
            // AbsoluteLayoutFlags.All with bounds (0, 0, 1, 1) makes the child cover the whole
            // layout. Every later child uses full size too, so they overlap, and children added
            // later draw above earlier ones.
            labelLayout.Children.Add(Title, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            ImageButton KebobButton = new ImageButton {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25,
                Source = "kebob_icon",
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                IsVisible = true
            };
            // Visible at first; it is passed into the wrapper so the caller can handle taps and
            // hide it.
            labelLayout.Children.Add(KebobButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Hidden at first and drawn above the kebob, so it only appears once the caller sets
            // IsVisible.
            Button TitleButton = new Button {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 44,
                Text = buttonText.ToUpper(),
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                TextColor = App.ColorDictionary[AppColor.ColorAccent],
                FontSize = 20,
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                IsVisible = false
            };
            

            labelLayout.Children.Add(TitleButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // Hidden container with the TextLight background that holds the card button; it
            // becomes visible only when the caller shows it.
            StackLayout CardContent = new StackLayout {
                BackgroundColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 36,
                IsVisible = false
            };
            // The button shows cardText as given, without upper-casing, in 12-point text with
            // padding 10.
            Button CardButton = new Button {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 36,
                Padding = 10,
                Text = cardText,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                TextColor = App.ColorDictionary[AppColor.ColorPrimaryLight],
                FontSize = 12,
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent]
            };
            CardContent.Children.Add(CardButton);
            // With width fraction 1, the proportional x of .5 places the child at (parentWidth −
            // childWidth) × 0.5 = 0. So this card starts at the left edge like the others, and it
            // is added last, so it draws on top.
            labelLayout.Children.Add(CardContent, new Rectangle(.5, 0, 1, 1), AbsoluteLayoutFlags.All);

            // The whole overlay block becomes the row's second child, after the menu button.
            titleLayout.Children.Add(labelLayout);

            wrapperLayout.Children.Add(titleLayout);
            // The argument order is layout, kebob, text button, card container, card button, and
            // the wrapper takes them in that order.
            return new CardButtonTitleView(wrapperLayout, KebobButton, TitleButton, CardContent, CardButton);
        }
        /// <summary>
        /// Back-button version of CardButtonMenuTitleView. It has the same four overlapping
        /// children and starting visibility, with padding Thickness(10, 6).
        /// </summary>
        public CardButtonTitleView CardButtonBackTitleView(string title, string buttonText, string cardText) {
            StackLayout wrapperLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            wrapperLayout.Children.Add(BeldeTraHeader());

            StackLayout titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary],
                Padding = new Thickness(10, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Back arrow instead of the menu button; the rest of the row matches the menu version.
            titleLayout.Children.Add(CreateBackButton());
            AbsoluteLayout labelLayout = new AbsoluteLayout {
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Label Title = new Label {
                Text = title,
                TextColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Full-size bounds, like every child of labelLayout, so stacking order alone decides
            // which one shows on top.
            labelLayout.Children.Add(Title, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Visible at first; the text button and card below start hidden.
            ImageButton KebobButton = new ImageButton {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25,
                Source = "kebob_icon",
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                IsVisible = true
            };
            labelLayout.Children.Add(KebobButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Button TitleButton = new Button {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 44,
                Text = buttonText.ToUpper(),
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                TextColor = App.ColorDictionary[AppColor.ColorAccent],
                FontSize = 20,
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                IsVisible = false
            };


            labelLayout.Children.Add(TitleButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            StackLayout CardContent = new StackLayout {
                BackgroundColor = App.ColorDictionary[AppColor.TextLight],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 36,
                IsVisible = false
            };
            Button CardButton = new Button {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 36,
                Padding = 10,
                Text = cardText,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                TextColor = App.ColorDictionary[AppColor.ColorPrimaryLight],
                FontSize = 12,
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent]
            };
            CardContent.Children.Add(CardButton);
            // Added last, so when shown it sits above the title, the kebob and the text button.
            labelLayout.Children.Add(CardContent, new Rectangle(.5, 0, 1, 1), AbsoluteLayoutFlags.All);

            titleLayout.Children.Add(labelLayout);

            wrapperLayout.Children.Add(titleLayout);
            // Returned with the same argument order as the menu version, so callers can treat both
            // alike.
            return new CardButtonTitleView(wrapperLayout, KebobButton, TitleButton, CardContent, CardButton);
        }
        /// <summary>
        /// Builds the strip shown above every title view: a StackLayout with the ColorAccentLight
        /// background holding the header image. Each call makes new views, which is why every title
        /// builder calls it again.
        /// </summary>
        public View BeldeTraHeader() {
            StackLayout headerLayout = new StackLayout {
                BackgroundColor = App.ColorDictionary[AppColor.ColorAccentLight],
                Padding = new Thickness(0,0)
            };
            
            // The image requests 51 × 297 units, and StartAndExpand keeps it at the left while the
            // ContentView fills the strip's width.
            ContentView headerImage = new ContentView {
                Content = new Image { Source = "beldetra_header", HeightRequest = 51, WidthRequest = 297, HorizontalOptions = LayoutOptions.StartAndExpand },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutFlags(headerImage, AbsoluteLayoutFlags.HeightProportional);
            AbsoluteLayout.SetLayoutBounds(headerImage, new Rectangle(0, 0, 350, 1));
            headerLayout.Children.Add(headerImage);

            return headerLayout;
        }
        /// <summary>
        /// Makes a new 40 × 40 menu ImageButton each call, with a 10-unit right margin that
        /// separates it from the next item in the row. Its Clicked event goes to
        /// SendMenuButtonCall.
        /// </summary>
        public ImageButton CreateMenuButton() {
            ImageButton MenuButton = new ImageButton {
                Source = "menu_icon",
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 10, 0)
            };
            // Subscribed here, so every title view built with this button toggles the MainPage's
            // IsPresented flag.
            MenuButton.Clicked += SendMenuButtonCall;
            return MenuButton;
        }
        /// <summary>
        /// Back-arrow counterpart of CreateMenuButton, with the same size and margin. Its Clicked
        /// event goes to SendBackButtonCall.
        /// </summary>
        public ImageButton CreateBackButton() {
            ImageButton BackButton = new ImageButton {
                Source = "back_icon",
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 10, 0)
            };
            BackButton.Clicked += SendBackButtonCall;
            return BackButton;
        }
        /// <summary>
        /// Builds a card in three parts: a header with the title and an optional image, a
        /// description, and a footer with one or two underlined ExtendedLabel actions. Only the
        /// description uses the book font. The card sits inside a translucent full-size overlay.
        /// Button2 is null when button2 is empty or null. No tap handlers are attached, so callers
        /// wire them, as DrawNotificationCard does.
        /// </summary>
        public NotificationCardView CreateNotificationCard(string title, string description, string button1, string button2 = "", string image = "") {
            // Color(1, 1, 1, 0.2f) is white at 20% opacity. InputTransparent = false lets the
            // overlay take taps meant for content behind it.
            StackLayout overlay = new StackLayout {
                BackgroundColor = new Color(1, 1, 1, 0.2f),
                InputTransparent = false
            };
            // This frame is the visible card and is returned as the wrapper's card; the overlay is
            // returned separately.
            Frame cardFrame = new Frame {
                BackgroundColor = Color.White,
                HasShadow = true,
                Margin = new Thickness(10)
            };
            overlay.Children.Add(cardFrame);
            StackLayout cardBody = new StackLayout {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(5)
            };
            cardFrame.Content = cardBody;

            // Horizontal, so the optional image sits to the right of the title.
            StackLayout cardHeader = new StackLayout {
                Orientation = StackOrientation.Horizontal,
            };
            cardHeader.Children.Add(new Label {
                Text = title,
                TextColor = App.ColorDictionary[AppColor.TextPrimary],
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
            });
            // With an empty or null image, no image view is created and the header holds only the
            // title.
            if (!String.IsNullOrEmpty(image)) {
                // image must be a manifest resource name from this assembly, such as
                // "MilaTor.Resources.card_dlComplete.png" in CreateDownloadCompleteCard.
                cardHeader.Children.Add(new ContentView {
                    Content = new Image { Source = ImageSource.FromResource(image, typeof(ExtendedContentPage).GetTypeInfo().Assembly) }
                });
            }
            cardBody.Children.Add(cardHeader);
            cardBody.Children.Add(new Label {
                Text = description,
                TextColor = App.ColorDictionary[AppColor.TextSecondary],
                FontSize = 12,
                LineHeight = 1.2,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Book" : "Fonts/Gotham-Book.otf#Gotham-Book"
            });
            // EndAndExpand makes the footer take the body's spare height, keeping the actions at
            // the bottom of the card.
            StackLayout cardFooter = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // The first action is always created, even when button1 is empty, and StartAndExpand
            // places it at the left.
            ExtendedLabel Button1 = new ExtendedLabel {
                BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                Text = button1,
                TextColor = App.ColorDictionary[AppColor.ColorPrimaryLight],
                TextDecorations = TextDecorations.Underline,
                FontSize = 14,
                FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            cardFooter.Children.Add(Button1);

            // Stays null unless second text is given, so code that uses the wrapper's button2 must
            // expect null.
            ExtendedLabel Button2 = null;
            if (!String.IsNullOrEmpty(button2)) {
                // EndAndExpand with end text alignment places the second action at the right of
                // the footer.
                Button2 = new ExtendedLabel {
                    BackgroundColor = App.ColorDictionary[AppColor.ColorTransparent],
                    Text = button2,
                    TextColor = App.ColorDictionary[AppColor.ColorPrimaryLight],
                    TextDecorations = TextDecorations.Underline,
                    FontSize = 14,
                    FontFamily = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                cardFooter.Children.Add(Button2);
            }
            cardBody.Children.Add(cardFooter);
            
            // The arguments go in the order card, first action, second action (possibly null),
            // overlay.
            return new NotificationCardView(cardFrame, Button1, Button2, overlay);
        }
        /// <summary>
        /// Empty virtual hook with a DownloadEventArgs parameter; a derived page can override it to
        /// react to a finished download.
        /// </summary>
        protected virtual void OnFileDownloaded(object sender, DownloadEventArgs e) {
        }
        /// <summary>
        /// Single-action card with an embedded image, placed with AbsoluteLayout bounds sized from
        /// the main page. Width and Height are -1 until the page has been laid out, so call it
        /// after layout. Example: a 400 × 800 page gives width 400 × 0.975 = 390 and height 800 ÷
        /// 4.5 ≈ 177.8.
        /// </summary>
        protected View CreateDownloadCompleteCard() {
            // The second action text is empty, so the card gets no second action. No handler is
            // attached to "Dismiss" here.
            NotificationCardView DownloadCompleteCard = CreateNotificationCard(
                "Download Complete!",
                "Your course has been downloaded successfully.",
                "Dismiss", "", "MilaTor.Resources.card_dlComplete.png");

            // Only the card frame is returned; the translucent overlay that wraps it is not.
            View root = DownloadCompleteCard.card;

            // PositionProportional: x .5 centres the card horizontally and y 0 puts it at the top,
            // while width and height stay absolute units.
            AbsoluteLayout.SetLayoutFlags(DownloadCompleteCard.card, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(DownloadCompleteCard.card,
                new Rectangle(.5, 0, Application.Current.MainPage.Width * 0.975, Application.Current.MainPage.Height / 4.5));

            return root;
        }
        /// <summary>
        /// Two-action card sized from the height and width the caller passes. Heights up to 600 get
        /// a card 35% as tall, and taller ones 25%, with width always 98%. Example: 360 × 550 gives
        /// 352.8 × 192.5; 400 × 800 gives 392 × 200. buttonTwoText must not be empty, because the
        /// second action only exists for non-empty text.
        /// </summary>
        protected NotificationCardView DrawNotificationCard(double height, double width, NotificationType title, NotificationMessage message, string buttonOneText = "Dismiss", string buttonTwoText = "Ok", EventHandler buttonOneMethod = null, EventHandler buttonTwoMethod = null) {
            NotificationCardView NotificationCard =
                    CreateNotificationCard(title.Value, message.Value, buttonOneText, buttonTwoText);

            // The handlers default to null, and adding a null delegate to an event leaves it
            // without a subscriber, so omitted handlers are harmless.
            NotificationCard.button1.Clicked += buttonOneMethod;
            // Relies on button2 existing, which holds only when buttonTwoText is non-empty.
            NotificationCard.button2.Clicked += buttonTwoMethod;

            double cardHeight;
            double cardWidth;
            // 600 is inclusive, so a height of exactly 600 still gets the 35% card.
            if (height <= 600) {
                cardHeight = 0.35 * height;
                cardWidth = 0.98 * width;
            } else {
                cardHeight = 0.25 * height;
                cardWidth = 0.98 * width;
            }

            // The card is centred at the top, with absolute width and height from the values
            // above.
            AbsoluteLayout.SetLayoutFlags(NotificationCard.card, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(NotificationCard.card,
                new Rectangle(.5, 0, cardWidth, cardHeight));

            // The overlay's bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All cover the whole
            // parent, dimming everything behind the card.
            AbsoluteLayout.SetLayoutFlags(NotificationCard.overlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(NotificationCard.overlay,
                new Rectangle(0, 0, 1, 1));
            return NotificationCard;
        }
        /// <summary>
        /// Single-action overload. It has the same height rule as the two-action version, but the
        /// card width is 90% instead of 98%. Example: 360 × 550 gives 324 × 192.5. button2 is never
        /// created, so only button1 gets a handler.
        /// </summary>
        protected NotificationCardView DrawNotificationCard(double height, double width, NotificationType title, NotificationMessage message, string buttonOneText = "Dismiss", EventHandler buttonOneMethod = null) {
            NotificationCardView NotificationCard =
                    CreateNotificationCard(title.Value, message.Value, buttonOneText);

            NotificationCard.button1.Clicked += buttonOneMethod;
            NotificationCard.button1.LineBreakMode = LineBreakMode.WordWrap;


            double cardHeight;
            double cardWidth;
            // Same 600 threshold as the two-action overload, inclusive.
            if (height <= 600) {
                cardHeight = 0.35 * height;
                cardWidth = 0.9 * width;
            } else {
                cardHeight = 0.25 * height;
                cardWidth = 0.9 * width;
            }

            // Centred at the top, like the two-action card.
            AbsoluteLayout.SetLayoutFlags(NotificationCard.card, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(NotificationCard.card,
                new Rectangle(.5, 0, cardWidth, cardHeight));

            // The overlay covers the whole parent, as in the two-action overload.
            AbsoluteLayout.SetLayoutFlags(NotificationCard.overlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(NotificationCard.overlay,
                new Rectangle(0, 0, 1, 1));
            return NotificationCard;
        }
        /// <summary>
        /// Keeps only the message, not the type or stack trace, in App's static field. Each call
        /// overwrites the previous value.
        /// </summary>
        protected void HandleError(Exception ex) {
            App._errorMessage = ex.Message;
        }
        /// <summary>
        /// Returns false at once without network access. Otherwise it returns the plugin's answer
        /// to whether the host accepts a connection on port 443 within 5000 ms.
        /// </summary>
        protected async Task<bool> IsServerReachableAndRunning() {
            var connectivity = CrossConnectivity.Current;
            
            // Skips the remote probe when no connection exists, so callers get an answer without
            // waiting for the timeout.
            if (!connectivity.IsConnected) {
                return false;
            }

            const string testPingUrl = "https://dev.identity.api.training.example";

            // The port is 443 and the timeout is 5000 milliseconds; an unreachable host makes this
            // call wait up to that long before false is returned.
            if (await connectivity.IsRemoteReachable(testPingUrl, 443, 5000)) {
                return true;
            }
            return false;
        }
    }
}
