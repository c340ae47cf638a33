/*
 * Hosts the app's master-detail shell, with a MenuPage in the master pane and a NavigationPage in
 * the detail pane. NavigateFromMenu maps a menu id to a detail page. It builds each NavigationPage
 * once and caches it in menuPages so later selections reuse it, except id 5, which is rebuilt. Id
 * 6 logs out: it clears the stored credentials through EmptyTokenBuilder and replaces the
 * application's root page with a login page.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Configuration;
using MilaTor.App_Start;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using TrainingSystem.Domain.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Backing field for TokenBuilder, which stays null until the property is first read.
        /// </summary>
        private ITokenBuilder _tokenBuilder;
        private string _username { get; set; }
        private int _currentPage { get; set; }
        private AuthUser _user { get; set; }
        private CoursesPage _page { get; set; }

        /// <summary>
        /// Resolves ITokenBuilder from the DI container on first access and stores it, so every
        /// later read returns that same instance.
        /// </summary>
        private ITokenBuilder TokenBuilder => _tokenBuilder ?? (_tokenBuilder =
                                                  ConfigurationConstants.DI.GetService<ITokenBuilder>()
        );

        /// <summary>
        /// Detail pages keyed by menu id, filled by NavigateFromMenu and never cleared, so a page
        /// keeps its state when the user switches away and back.
        /// </summary>
        Dictionary<int, NavigationPage> menuPages = new Dictionary<int, NavigationPage>();
        public MainPage()
        {
            InitializeComponent();
            Master = new MenuPage(true);
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            Detail = new NavigationPage(new CoursesPage());
        }

        public MainPage(AuthUser user)
        {
            InitializeComponent();
            _user = user;
            var showNewStudent = true;
            // Users whose Id contains "SiteId:6" get a menu without the new-student entry; the
            // same test gates the contact page in NavigateFromMenu.
            if (_user.Id.Contains("SiteId:6"))
            {
                showNewStudent = false;
            }
            Master = new MenuPage(showNewStudent);
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            Detail = new NavigationPage(new CoursesPage(_user));
        }
        public MainPage(CoursesPage page)
        {
            InitializeComponent();
            Master = new MenuPage(true);
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            // Keeps a reference to the caller's page, which is also wrapped directly as the
            // detail.
            _page = page;
            Detail = new NavigationPage(page);
        }

        public async Task NavigateFromMenu(int id)
        {
            // A page is built only on the first selection of its id; later selections take it from
            // the cache below.
            if (!menuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case 0:
                        menuPages.Add(id, new NavigationPage(new CoursesPage(_user)) { BarTextColor = Color.Black });
                        break;
                    case 1:
                        if (!_user.Id.Contains("SiteId:6"))
                        {
                            menuPages.Add(id,new NavigationPage(new ContactPage(_user)) { BarTextColor = Color.Black }); 
                        }
                        break;
                    case 2:
                        menuPages.Add(id, new NavigationPage(new NewStudentPage(_user)) { BarTextColor = Color.Black });
                        break;
                    case 3:
                        menuPages.Add(id, new NavigationPage(new TechnicalSupportPage(_user)) { BarTextColor = Color.Black }); 
                        break;
                    case 4:
                        menuPages.Add(id, new NavigationPage(new DownloadsPage(_user)) { BarTextColor = Color.Black }); 
                        break;
                    case 5:
                        menuPages.Add(id, new NavigationPage(new ProfilePage(_user)) { BarTextColor = Color.Black });
                        break;
                    case 6:
                        if (IsBusy)
                        {
                            System.Console.WriteLine("Method is running! IsBusy == True");
                        }
                        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                        cancellationTokenSource.Cancel();
                        // Credentials are cleared before the root page is swapped. The early
                        // return skips the cache lookup, so nothing is stored for id 6.
                        await EmptyTokenBuilder();
                        Application.Current.MainPage = new NavigationPage(new LoginPage(true))
                        {
                            BarTextColor = Color.White
                        };
                        return;

                }
            }
            else
            {
                if (id == 5)
                {
                    // The profile entry is replaced on each repeat selection rather than reused,
                    // and this instance is created without the user.
                    menuPages[id] = new NavigationPage(new ProfilePage()) { BarTextColor = Color.Black };
                }
            }

            var newPage = menuPages[id];
            // The detail is reassigned only when it differs from the current page. On Android, a
            // 100 ms pause follows the switch before the menu closes.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);
            }
            // Closes the master pane whether or not the detail changed.
            IsPresented = false;
        }

        private async Task EmptyTokenBuilder()
        {
            // IsBusy acts as a reentrancy guard: a call made while another is running returns
            // without clearing anything.
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                TokenBuilder.CurrentPassword = string.Empty;
                TokenBuilder.CurrentUsername = string.Empty;
            }
            catch (System.Exception e)
            {
                IsBusy = false;
                await DisplayAlert("Warning", e.Message, "Ok");
            }
            finally
            {
                // Resets the guard on both the success and failure paths.
                IsBusy = false;
            }
            
        }
    }
}
