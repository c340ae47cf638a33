/*
 * Shows the user's contact history as a list of message rows, newest first, and lets them select
 * answered messages and delete them. Conversations and coordinators come from the view model and
 * become DownloadsButton rows, which are added to ContentLayout and tracked in messageButtons; a
 * tapped row calls back into MessageButtonClicked, which either toggles its selection or opens the
 * full conversation. Each server call is preceded by a connectivity test (WiFi, or cellular with
 * internet access) and then a server reachability check, and a failure at either step shows a
 * notification card overlay. Deleting is a fixed sequence: the kebob reveals the card group,
 * StartManagement turns on selection, CompleteManagement asks for confirmation, and then Cancel or
 * Delete clears the selection and resets every row.
 */
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using MilaTor.Menus.Common;
using MilaTor.Resources;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactHistoryPage : ExtendedContentPage
    {
        #region Fields
        private CancellationTokenSource _cts;
        /// <summary>
        /// Every row built for a conversation. The page keeps them so it can disable and re-enable
        /// them together around navigation, and switch them in and out of the selectable state in
        /// management mode.
        /// </summary>
        private List<DownloadsButton> messageButtons = new List<DownloadsButton>();
        /// <summary>
        /// Rows picked while in management mode. MessageButtonClicked adds only rows whose
        /// conversation has Status "Answered", and both Cancel and Delete empty this list
        /// afterwards.
        /// </summary>
        private List<DownloadsButton> selectedMessages = new List<DownloadsButton>();
        /// <summary>
        /// Header built in the constructor. Its kebob button reveals the card group, its card
        /// button starts management, and its text button ends selection and asks for confirmation.
        /// </summary>
        private CardButtonTitleView cardTitleView;
        /// <summary>
        /// True from StartManagement until CompleteManagement. It decides whether tapping a row
        /// selects it or opens its conversation.
        /// </summary>
        private bool isManageMessages;
        /// <summary>
        /// The overlay card currently shown, or null once it has been dismissed, cancelled or
        /// confirmed.
        /// </summary>
        private View notificationCard;

        private ContactHistoryViewModel _viewModel;
        /// <summary>
        /// Null until the first load. Together with RefreshView.IsRefreshing, this null check
        /// decides whether a fresh fetch is needed.
        /// </summary>
        private IEnumerable<Conversation> conversations = null;
        /// <summary>
        /// Coordinators used to put a name on each row, matched by TrainingCoordinatorId.
        /// </summary>
        private IEnumerable<TrainingCoordinator> trainers = null;
        private bool _isRefreshing;
        /// <summary>
        /// Set while OpenViewMessage is loading and navigating, so a second tap during that time is
        /// ignored.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// isSmallDevice is set when the main display height is below 900. isDeleted holds the
        /// result of the last server delete. isPageInitalized is set on the first OnAppearing.
        /// </summary>
        private bool isSmallDevice, isDeleted, isPageInitalized;
        private Command _refreshCommand;
        #endregion

        #region Private Properties
        /// <summary>
        /// The signed-in user. It is given to the view model and to the conversation page.
        /// </summary>
        private AuthUser User { get; set; }
        private Conversation conversationHolder { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// Raises PropertyChanged so that bindings against this page see the new value;
        /// RefreshView's BindingContext is set to this page.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        /// <summary>
        /// Created on first access and then cached, so OpenViewMessage can reattach the very same
        /// command instance after it has been detached during navigation.
        /// </summary>
        public System.Windows.Input.ICommand RefreshCommand =>
            _refreshCommand ?? (_refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
        #endregion

        public ContactHistoryPage(AuthUser user)
        {
            try
            {
                InitializeComponent();
                NavigationPage.SetHasNavigationBar(this, false);
                if (DeviceDisplay.MainDisplayInfo.Height < 900)
                {
                    isSmallDevice = true;
                }

                User = user;
                BindingContext = _viewModel = new ContactHistoryViewModel(user);

                // The XAML children are copied out and the layout is cleared, so the header can go
                // in first and the copied children can follow in their original order.
                View[] originalChildren = PageLayout.Children.ToArray();
                PageLayout.Children.Clear();

                //card management
                cardTitleView = CardButtonBackTitleView(Title, "Delete", "Delete Message(s)");
                // The kebob stays hidden until a load finds at least one answered conversation.
                cardTitleView.kebobButton.IsVisible = false;
                cardTitleView.kebobButton.Clicked += KebobButtonClicked;
                cardTitleView.textButton.Clicked += CompleteManagement;
                cardTitleView.cardButton.Clicked += StartManagement;
                PageLayout.Children.Add(cardTitleView.view);

                // Re-adds the XAML children below the header, keeping their original order.
                for (int i = 0; i < originalChildren.Length; i++)
                {
                    PageLayout.Children.Add(originalChildren[i]);
                }

                // IsRefreshing starts as true, which shows the spinner during the first load and
                // also satisfies the fetch condition in OnAppearing.
                RefreshView.BindingContext = this;
                RefreshView.IsRefreshing = true;
                RefreshView.Command = RefreshCommand;
            }
            catch (Exception err)
            {
                string msg = err.Message;
            }
        }

        #region Lifecycle Methods
        /// <summary>
        /// Loads the list and builds the rows when the page first appears. Each failure path shows
        /// a notification card instead, and every path leaves the kebob hidden unless answered
        /// conversations exist.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Makes sure that OnAppearing is only triggered once. Prevents slide down notifications from playing during initalization.
            if (!isPageInitalized) 
            {
                isPageInitalized = true;
                base.OnAppearing();
                cardTitleView.kebobButton.IsEnabled = false; //Only reenabled when appropiate.
                cardTitleView.kebobButton.IsVisible = false; //Only revealed when appropiate.
                try
                {
                    // WiFi alone counts as online. Cellular counts only when NetworkAccess is
                    // Internet, so a cellular-only device reporting ConstrainedInternet falls
                    // through to the InternetConnection card.
                    IEnumerable<ConnectionType> types = CrossConnectivity.Current.ConnectionTypes;
                    if (types.Contains(ConnectionType.WiFi) || (types.Contains(ConnectionType.Cellular) && Connectivity.NetworkAccess == NetworkAccess.Internet))
                    {
                        //// Internet available
                        if (await IsServerReachableAndRunning())
                        {
                            // Fetches when nothing is loaded yet, or when the spinner is still on;
                            // the spinner is still on for the first appearance because the
                            // constructor switched it on.
                            if (conversations == null || RefreshView.IsRefreshing)
                            {
                                conversations = await GetAllContactHistory();
                                // GetAllContactHistory returns null when the fetch throws, so a
                                // failed fetch takes the same path as an empty list and shows the
                                // no-messages label.
                                if (conversations != null && conversations.Count() > 0)
                                {
                                    trainers = await _viewModel.GetCoordinators();
                                    // With no coordinators the method returns here: no rows are
                                    // added, and the spinner keeps its current state.
                                    if (trainers == null || trainers.Count() <= 0) return;
                                    // The kebob is shown only if some conversation is Answered,
                                    // because only answered rows can be selected for deletion.
                                    if (conversations.Any(x => x.Status == "Answered"))
                                    {
                                        cardTitleView.kebobButton.IsEnabled = true; //Only reenabled when appropiate.
                                        cardTitleView.kebobButton.IsVisible = true; //Only revealed when appropiate.
                                    }
                                    else
                                    {
                                        cardTitleView.kebobButton.IsEnabled = false; //Only reenabled when appropiate.
                                        cardTitleView.kebobButton.IsVisible = false; //Only revealed when appropiate.
                                    }
                                    // Sorted newest first. For example, a conversation submitted
                                    // on the 5th of a month is listed above one submitted on the
                                    // 3rd.
                                    conversations = conversations.OrderByDescending(c => c.DateSubmitted);
                                    foreach (Conversation _conversation in conversations)
                                    {
                                        DownloadsButton messageButton = new DownloadsButton();
                                        // The coordinator is matched on TrainingCoordinatorId, and
                                        // the name is built as first name, a space, then last
                                        // name; a coordinator missing from the list leaves it blank.
                                        string trainerName = trainers.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.FirstName + " " + 
                                        trainers.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.LastName;
                                        // The title is the short date in the current culture, then
                                        // the subject, then the coordinator name, joined by " ::
                                        // ". For subject Schedule it reads "<short date> ::
                                        // Schedule :: First Last".
                                        string buttonTitle = _conversation.DateSubmitted.ToString("d") + " :: " + _conversation.Subject + " :: " + trainerName;
                                        // This turns the spinner off as soon as the first row is
                                        // built; later iterations set it to false again.
                                        RefreshView.IsRefreshing = false;
                                        messageButton.SetProperties(buttonTitle);
                                        // Gives the row this page and its conversation; the
                                        // selection and delete handlers later read the row's
                                        // conversation.
                                        messageButton.SetData(this, _conversation);
                                        ContentLayout.Children.Add(messageButton);
                                        // Each row is also tracked for enabling, disabling and
                                        // selection.
                                        messageButtons.Add(messageButton);
                                    }
                                }
                                else
                                {
                                    // An empty or failed fetch shows a centred label and hides the
                                    // kebob.
                                    RefreshView.IsRefreshing = false;
                                    Label noMessagesFound = new Label();
                                    noMessagesFound.Text = "You have no messages at this time.";
                                    noMessagesFound.IsVisible = true;
                                    noMessagesFound.FontSize = 16;
                                    noMessagesFound.HorizontalOptions = LayoutOptions.CenterAndExpand;
                                    noMessagesFound.Margin = new Thickness(0, 40);
                                    noMessagesFound.TextColor = Color.Black;
                                    ContentLayout.Children.Add(noMessagesFound);
                                    cardTitleView.kebobButton.IsEnabled = false; //Only reenabled when appropiate.
                                    cardTitleView.kebobButton.IsVisible = false; //Only revealed when appropiate.
                                }
                            }
                            else
                            {
                                // Conversations cannot be null here, because the null case took
                                // the branch above. The cached list is reused, but the
                                // coordinators are fetched again and the rows are rebuilt.
                                if (conversations.Count() > 0)
                                {
                                    trainers = await _viewModel.GetCoordinators();
                                    if (conversations.Any(x => x.Status == "Answered"))
                                    {
                                        cardTitleView.kebobButton.IsEnabled = true; //Only reenabled when appropiate.
                                        cardTitleView.kebobButton.IsVisible = true; //Only revealed when appropiate.
                                    }
                                    else
                                    {
                                        cardTitleView.kebobButton.IsEnabled = false; //Only reenabled when appropiate.
                                        cardTitleView.kebobButton.IsVisible = false; //Only revealed when appropiate.
                                    }
                                    conversations = conversations.OrderByDescending(c => c.DateSubmitted);
                                    foreach (Conversation _conversation in conversations)
                                    {
                                        DownloadsButton messageButton = new DownloadsButton();
                                        // The null-conditional operators let a null coordinator
                                        // list through. With no match, the name is null + " " +
                                        // null, which is a single space.
                                        string trainerName = trainers?.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.FirstName + " " + 
                                        trainers?.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.LastName;
                                        string buttonTitle = _conversation.DateSubmitted.ToString("d") + " :: " + _conversation.Subject + " :: " + trainerName;
                                        RefreshView.IsRefreshing = false;
                                        messageButton.SetProperties(buttonTitle);
                                        messageButton.SetData(this, _conversation);
                                        ContentLayout.Children.Add(messageButton);
                                        messageButtons.Add(messageButton);
                                    }
                                }
                                else
                                {
                                    RefreshView.IsRefreshing = false;
                                    Label noMessagesFound = new Label();
                                    noMessagesFound.Text = "You have no messages at this time.";
                                    noMessagesFound.IsVisible = true;
                                    noMessagesFound.FontSize = 16;
                                    noMessagesFound.HorizontalOptions = LayoutOptions.CenterAndExpand;
                                    noMessagesFound.Margin = new Thickness(0, 40);
                                    noMessagesFound.TextColor = Color.Black;
                                    ContentLayout.Children.Add(noMessagesFound);
                                    cardTitleView.kebobButton.IsEnabled = false; //Only reenabled when appropiate.
                                    cardTitleView.kebobButton.IsVisible = false; //Only revealed when appropiate.
                                }
                            }
                        }
                        else
                        {
                            // Online, but the server check failed: any previous card is removed
                            // and a ServerConnection card is added to FullLayout. Its Dismiss
                            // button leaves the page.
                            if (notificationCard != null)
                            {
                                FullLayout.Children.Remove(notificationCard);
                            }
                            NotificationCardView notification = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError,
                        NotificationMessage.ServerConnection, "Dismiss", DismissButtonClicked);
                            notificationCard = notification.overlay;
                            FullLayout.Children.Add(notificationCard);
                        }
                    }
                    else
                    {
                        // No usable connection: the same card flow as above, but with the
                        // InternetConnection message.
                        if (notificationCard != null)
                        {
                            FullLayout.Children.Remove(notificationCard);
                        }
                        NotificationCardView notification = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.ConnectionError,
                        NotificationMessage.InternetConnection, "Dismiss", DismissButtonClicked);
                        notificationCard = notification.overlay;
                        FullLayout.Children.Add(notificationCard);
                    }
                }
                catch (Exception err)
                {
                    string msg = err.Message;
                    // Rethrown after the message is read. Because OnAppearing is async void, the
                    // exception is raised on the UI synchronization context and is not returned to
                    // a caller.
                    throw;
                }
            }
        }
        /// <summary>
        /// Defers to the default back handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Pull-to-refresh handler. It clears the visible rows, fetches again without the
        /// connectivity test, and rebuilds the list in the same newest-first format.
        /// </summary>
        private async Task ExecuteRefreshCommand()
        {
            ContentLayout.Children.Clear();
            RefreshView.IsRefreshing = true;
            conversations = await GetAllContactHistory();
            if (conversations != null && conversations.Count() > 0)
            {
                // Coordinators are fetched again with each refresh so that names of newly added
                // coordinators resolve.
                trainers = await _viewModel.GetCoordinators();
                conversations = conversations.OrderByDescending(c => c.DateSubmitted);
                foreach (Conversation _conversation in conversations)
                {
                    DownloadsButton messageButton = new DownloadsButton();
                    string trainerName = trainers?.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.FirstName + " " + 
                    trainers?.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.LastName;
                    string buttonTitle = _conversation.DateSubmitted.ToString("d") + " :: " + _conversation.Subject + " :: " + trainerName;
                    RefreshView.IsRefreshing = false;
                    messageButton.SetProperties(buttonTitle);
                    messageButton.SetData(this, _conversation);
                    ContentLayout.Children.Add(messageButton);
                    messageButtons.Add(messageButton);
                }
            }
            else
            {
                // The empty or failed refresh shows the no-messages label and hides the kebob.
                RefreshView.IsRefreshing = false;
                Label noMessagesFound = new Label();
                noMessagesFound.Text = "You have no messages at this time.";
                noMessagesFound.IsVisible = true;
                noMessagesFound.FontSize = 16;
                noMessagesFound.HorizontalOptions = LayoutOptions.CenterAndExpand;
                noMessagesFound.Margin = new Thickness(0, 40);
                noMessagesFound.TextColor = Color.Black;
                ContentLayout.Children.Add(noMessagesFound);
                cardTitleView.kebobButton.IsEnabled = false; //Only reenabled when appropiate.
                cardTitleView.kebobButton.IsVisible = false; //Only revealed when appropiate.
            }
            // Ends the pull-to-refresh spinner once the rows or the label are in place.
            RefreshView.IsRefreshing = false;
        }
        #endregion

        /// <summary>
        /// Wraps the view model fetch. Any exception becomes null, which the callers treat the same
        /// as an empty history.
        /// </summary>
        private async Task<IEnumerable<Conversation>> GetAllContactHistory()
        {
            try
            {
                return await _viewModel.RetrieveContactHistory();
            }
            catch (Exception err)
            {
                string msg = err.Message;
                return null;
            }
        }

        /// <summary>
        /// Runs the same load flow as OnAppearing, but every UI change is queued through
        /// Device.BeginInvokeOnMainThread so the fetch itself need not run on the UI thread.
        /// Exceptions are caught and swallowed by the outer catch.
        /// </summary>
        private async Task RetrieveContactHistory()
        {
            try
            {
                IEnumerable<ConnectionType> types = CrossConnectivity.Current.ConnectionTypes;
                if (types.Contains(ConnectionType.WiFi) || (types.Contains(ConnectionType.Cellular) && Connectivity.NetworkAccess == NetworkAccess.Internet))
                {
                    //// Internet available
                    if (await IsServerReachableAndRunning())
                    {
                        if (conversations == null || RefreshView.IsRefreshing)
                        {
                            // This calls the view model directly, without the null-on-failure
                            // wrapper, so an exception here lands in the outer catch.
                            conversations = await _viewModel.RetrieveContactHistory();
                            if (conversations.Count() > 0)
                            {
                                trainers = await _viewModel.GetCoordinators();
                                conversations = conversations.OrderByDescending(c => c.DateSubmitted);
                                foreach (Conversation _conversation in conversations)
                                {
                                    // Each row is queued to the main thread separately. From C# 5
                                    // on, each foreach iteration gets its own _conversation
                                    // variable, so every queued action builds the row for its own
                                    // conversation.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DownloadsButton messageButton = new DownloadsButton();
                                        string trainerName = trainers?.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.FirstName + " " + 
                                        trainers?.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.LastName;
                                        string buttonTitle = _conversation.DateSubmitted.ToString("d") + " :: " + _conversation.Subject + " :: " + trainerName;
                                        RefreshView.IsRefreshing = false;
                                        messageButton.SetProperties(buttonTitle);
                                        messageButton.SetData(this, _conversation);
                                        ContentLayout.Children.Add(messageButton);
                                        messageButtons.Add(messageButton);
                                    });
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The label is queued to the main thread like the rows; unlike
                                    // the other empty paths, it sets no font, margin or colour.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        RefreshView.IsRefreshing = false;
                                        Label messageListIsNull = new Label();
                                        messageListIsNull.Text = "You have no messages at this time.";
                                        messageListIsNull.IsVisible = true;
                                        ContentLayout.Children.Add(messageListIsNull);
                                    });


                                }
                                catch (Exception err)
                                {
                                    string msg = err.Message;
                                }

                            }
                        }
                        else
                        {
                            // The cached list is used as it stands, with no re-sort and no new
                            // coordinator fetch. These titles show the text CLASS where the other
                            // paths show the subject.
                            foreach (Conversation _conversation in conversations)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DownloadsButton messageButton = new DownloadsButton();
                                    string trainerName = trainers?.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.FirstName + " " +
                                    trainers?.Where(t => t.Id == _conversation.TrainingCoordinatorId).FirstOrDefault()?.LastName;
                                    string buttonTitle = _conversation.DateSubmitted.ToString("d") + " :: " + "CLASS" + " :: " + trainerName;
                                    messageButton.SetProperties(buttonTitle);
                                    messageButton.SetData(this, _conversation);
                                    ContentLayout.Children.Add(messageButton);
                                    messageButtons.Add(messageButton);
                                });
                            }
                        }

                    }
                    else
                    {
                        // The server-failure card is drawn on the main thread and placed in
                        // PageLayout, sized to that layout.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (notificationCard != null)
                            {
                                PageLayout.Children.Remove(notificationCard);
                            }
                            NotificationCardView notification = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError,
                        NotificationMessage.ServerConnection, "Dismiss", DismissButtonClicked);
                            notificationCard = notification.overlay;
                            PageLayout.Children.Add(notificationCard);
                        });

                    }

                }
                else
                {
                    // The no-connection card is placed the same way, with the InternetConnection
                    // message.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (notificationCard != null)
                        {
                            PageLayout.Children.Remove(notificationCard);
                        }
                        NotificationCardView notification = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError,
                        NotificationMessage.InternetConnection, "Dismiss", DismissButtonClicked);
                        notificationCard = notification.overlay;
                        PageLayout.Children.Add(notificationCard);
                    });

                }
            }

            catch (Exception err)
            {
                string msg = err.Message;
            }
        }

        /// <summary>
        /// Deletes one conversation by id once connectivity and the server check pass, and keeps
        /// the result in isDeleted. On either failure it shows the matching connection card
        /// instead.
        /// </summary>
        private async Task DeleteMessage(string id)
        {
            IEnumerable<ConnectionType> types = CrossConnectivity.Current.ConnectionTypes;
            if (types.Contains(ConnectionType.WiFi) || (types.Contains(ConnectionType.Cellular) && Connectivity.NetworkAccess == NetworkAccess.Internet))
            {
                //// Internet available
                if (await IsServerReachableAndRunning())
                {
                    isDeleted = await _viewModel.DeleteMessage(id);
                }
                else
                {
                    if (notificationCard != null)
                    {
                        PageLayout.Children.Remove(notificationCard);
                    }
                    NotificationCardView notification = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError,
                NotificationMessage.ServerConnection, "Dismiss", DismissButtonClicked);
                    notificationCard = notification.overlay;
                    PageLayout.Children.Add(notificationCard);
                }

            }
            else
            {
                if (notificationCard != null)
                {
                    PageLayout.Children.Remove(notificationCard);
                }
                NotificationCardView notification = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError,
                NotificationMessage.InternetConnection, "Dismiss", DismissButtonClicked);
                notificationCard = notification.overlay;
                PageLayout.Children.Add(notificationCard);
            }
        }

        /// <summary>
        /// Called by a row when it is tapped. In management mode a second tap on a selected row
        /// deselects it, and a new row is added only if its Status is "Answered". For example, a
        /// "Submitted" row is ignored. Outside management mode the tap opens the conversation.
        /// </summary>
        public void MessageButtonClicked(DownloadsButton sender, Conversation _conversation)
        {
            if (isManageMessages)
            {
                if (selectedMessages.Contains(sender))
                {
                    selectedMessages.Remove(sender);
                }
                else
                {
                    // The first test adds nothing: any status equal to "Answered" is already not
                    // "Submitted".
                    if (sender.conversation.Status != "Submitted" && sender.conversation.Status == "Answered")
                    {
                        selectedMessages.Add(sender);
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                OpenViewMessage(_conversation);
            }
        }

        /// <summary>
        /// Opens the full conversation page for the tapped row. The rest of the page is locked
        /// until the navigation completes.
        /// </summary>
        private async void OpenViewMessage(Conversation _conversation)
        {
            if (!_isRunning)
            {
                _isRunning = true;
                // Pull-to-refresh is switched off and every row is disabled while the conversation
                // loads, so the list cannot change under the pending navigation; both come back
                // once the conversation page is shown.
                RefreshView.Command = null;
                RefreshView.IsRefreshing = true;
                foreach (DownloadsButton button in messageButtons)
                {
                    button.IsEnabled = false;
                }
                Conversation conversation;
                // This local trainers list is fetched fresh and hides the field of the same name.
                // messageTrainer stays null if no coordinator id matches or the fetch fails.
                IEnumerable<TrainingCoordinator> trainers = await _viewModel.RetrieveTrainers();
                TrainingCoordinator messageTrainer = null;
                foreach (TrainingCoordinator trainer in trainers ?? Enumerable.Empty<TrainingCoordinator>())
                {
                    if (trainer.Id == _conversation.TrainingCoordinatorId)
                    {
                        messageTrainer = trainer;
                        break;
                    }
                }

                // The full conversation is fetched by SubjectId, not by the conversation's own
                // identity.
                conversation = await _viewModel.RetrieveFullConversation(_conversation.SubjectId);
                RefreshView.IsRefreshing = false;
                // PushAsync completes once the new page is shown, so the rows are re-enabled while
                // the conversation page is still open.
                // A failed fetch opens the row's own conversation, which that page loads again.
                await Navigation.PushAsync(new ContactViewMessagePage(User, conversation ?? _conversation, messageTrainer));

                foreach (DownloadsButton button in messageButtons)
                {
                    button.IsEnabled = true;
                }
                // Reattaches the cached command, so pull-to-refresh works again after the page is
                // shown.
                RefreshView.Command = RefreshCommand;

                _isRunning = false;
            }
        }

        /// <summary>
        /// Hides the kebob and reveals the card group that holds the manage button; StartManagement
        /// hides the group again.
        /// </summary>
        public void KebobButtonClicked(object sender, EventArgs e)
        {
            cardTitleView.kebobButton.IsVisible = false;
            cardTitleView.cardGroup.IsVisible = true;
        }

        /// <summary>
        /// Reverses KebobButtonClicked: hides the card group and shows the kebob again.
        /// </summary>
        public void HideCard() {
            cardTitleView.cardGroup.IsVisible = false;
            cardTitleView.kebobButton.IsVisible = true;
        }

        /// <summary>
        /// Enters selection mode. Rows with Status "Submitted" are made non-selectable and all
        /// others selectable, but MessageButtonClicked still accepts only "Answered" rows.
        /// </summary>
        public void StartManagement(object sender, EventArgs e)
        {
            isManageMessages = true;
            for(int i = 0; i < messageButtons.Count; i++) {
                if(messageButtons[i].conversation.Status == "Submitted") {
                    messageButtons[i].ToggleSelectable(false);
                } else {
                    messageButtons[i].ToggleSelectable(true);
                }
            }

            // Swaps the card group for the text button that ends selection.
            cardTitleView.cardGroup.IsVisible = false;
            cardTitleView.textButton.IsVisible = true;
        }

        /// <summary>
        /// Ends selection mode and shows a confirmation card with Cancel and Delete buttons. The
        /// chosen rows stay in selectedMessages until one of those handlers runs.
        /// </summary>
        public void CompleteManagement(object sender, EventArgs e)
        {
            isManageMessages = false;

            if (notificationCard != null)
            {
                ContentLayout.Children.Remove(notificationCard);
            }
            NotificationCardView notification = DrawNotificationCard(ContentLayout.Height, ContentLayout.Width, NotificationType.CustomType("Confirmation"),
            NotificationMessage.MessageDeletionConfirmation, "Cancel", "Delete", CancelButtonClicked, DeleteButtonClicked);
            notificationCard = notification.overlay;
            FullLayout.Children.Add(notificationCard);
        }

        /// <summary>
        /// Abandons the deletion: closes the card, drops the selection, makes every row
        /// non-selectable again and brings the kebob back.
        /// </summary>
        private void CancelButtonClicked(object sender, EventArgs e)
        {
            FullLayout.Children.Remove(notificationCard);
            notificationCard = null;
            selectedMessages.Clear();
            for(int i = 0; i < messageButtons.Count; i++) {
                messageButtons[i].ToggleSelectable(false);
            }
            cardTitleView.textButton.IsVisible = false;
            cardTitleView.kebobButton.IsVisible = true;
        }

        /// <summary>
        /// Removes each selected row from messageButtons and from the page, then awaits its server
        /// delete before moving on to the next. With three rows selected, this makes three
        /// DeleteMessage calls one after another.
        /// </summary>
        private async void DeleteButtonClicked(object sender, EventArgs e)
        {
            FullLayout.Children.Remove(notificationCard);
            notificationCard = null;
            if(selectedMessages.Count() > 0) {
                for(int i = 0; i < selectedMessages.Count; i++) {
                    messageButtons.Remove(selectedMessages[i]);
                    ContentLayout.Children.Remove(selectedMessages[i]);
                    // The id sent to the server is the row's subjectId.
                    string id = selectedMessages[i].subjectId;
                    await DeleteMessage(id);
                }
            }

            // Resets the state the same way Cancel does, so the next management round starts with
            // no selection.
            selectedMessages.Clear(); //Clean up for next time
            for(int i = 0; i < messageButtons.Count; i++) {
                messageButtons[i].ToggleSelectable(false);
            }
            cardTitleView.textButton.IsVisible = false;
            cardTitleView.kebobButton.IsVisible = true;
        }

        /// <summary>
        /// Closes the connection card and pops this page, since the list cannot be loaded without a
        /// connection.
        /// </summary>
        private void DismissButtonClicked(object sender, EventArgs e)
        {
            PageLayout.Children.Remove(notificationCard);
            notificationCard = null;
            Navigation.PopAsync();
        }

        /// <summary>
        /// Does the same as DismissButtonClicked: it removes the card from PageLayout, clears the
        /// field and pops the page.
        /// </summary>
        private void NavigateBackToContacts(object sender, EventArgs e)
        {
            PageLayout.Children.Remove(notificationCard);
            notificationCard = null;
            Navigation.PopAsync();
        }
    }
}
