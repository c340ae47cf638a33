using System.Collections.Generic;
using MilaTor.App_Start;
using MilaTor.Data;
using MilaTor.Helpers;
using MilaTor.Menus;
using MilaTor.Scripts;
using MilaTor.Scripts.Firebase;
using Xamarin.Forms;

namespace MilaTor
{
    /// <summary>
    /// The Forms application: shared colours and styles, the platform services the pages use, and
    /// the login page as the first page. The domain is set up separately by Initialize, which the
    /// platform head calls after LoadApplication.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// The app's colours by role; the same colours stand in the application resources under
        /// their names. AlertDark/AlertLight mark a field in error and must differ from the normal
        /// frame (TextPrimary) and fill (ColorWhite).
        /// </summary>
        public static Dictionary<AppColor, Color> ColorDictionary = new Dictionary<AppColor, Color>
        {
            { AppColor.TextTitle, Color.FromHex("#354052") },
            { AppColor.TextPrimary, Color.FromHex("#354052") },
            { AppColor.TextSecondary, Color.FromHex("#4A4A4A") },
            { AppColor.TextTertiary, Color.FromHex("#9B9B9B") },
            { AppColor.TextLight, Color.FromHex("#FFFFFF") },
            { AppColor.ColorPrimary, Color.FromHex("#354052") },
            { AppColor.ColorPrimaryLight, Color.FromHex("#4A6A94") },
            { AppColor.ColorTransparent, Color.Transparent },
            { AppColor.ColorWhite, Color.FromHex("#FFFFFF") },
            { AppColor.ColorAccent, Color.FromHex("#F5A31F") },
            { AppColor.ColorAccentLight, Color.FromHex("#33F5A31F") },
            { AppColor.AlertDark, Color.FromHex("#D0021B") },
            { AppColor.AlertLight, Color.FromHex("#FDE8EA") }
        };

        // Platform services, from the platform head (DependencyService).
        public static IAWSMessaging AWSMessaging { get; set; }
        public static ILocalNotification LocalNotification { get; set; }
        public static INavigationService NavigationService { get; set; }
        public static IDownloader Downloader { get; set; }
        public static IOrientationListener OrientationListener { get; set; }

        // Local storage, set by Initialize.
        public static LearningCenterDBLocal Database { get; set; }
        public static string DatabasePath { get; set; }

        public static WebRequestManager webRequestManager = new WebRequestManager();

        /// <summary>
        /// True on the compliance tablets, where courses that require WiFi need it to launch and
        /// download.
        /// </summary>
        public static bool IsComplianceTablet = false;

        /// <summary>
        /// Set when a course was run, so the course list reloads from the server.
        /// </summary>
        public static bool courseUpdateFlag = false;

        /// <summary>
        /// The last error message a page handled.
        /// </summary>
        public static string _errorMessage = string.Empty;

        public App()
        {
            AWSMessaging = DependencyService.Get<IAWSMessaging>();
            LocalNotification = DependencyService.Get<ILocalNotification>();
            NavigationService = DependencyService.Get<INavigationService>();
            Downloader = DependencyService.Get<IDownloader>();
            OrientationListener = DependencyService.Get<IOrientationListener>();

            AppResources.Fill(Resources, ColorDictionary);

            MainPage = new NavigationPage(new LoginPage()) { BarTextColor = Color.White };
        }

        /// <summary>
        /// Configures the domain and opens the local database. The platform head may call it more
        /// than once; only the first call does the work.
        /// </summary>
        public static void Initialize()
        {
            Startup.Initialize();
        }
    }
}
