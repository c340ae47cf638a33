/*
 * Shows one contact conversation thread as a stack of message posts, newest first, and lets the
 * user open a reply page. The constructor moves the page's existing content below a title bar with
 * a Reply button and wires a pull-to-refresh command. OnAppearing and the refresh command both
 * reload the thread by its subject id through the view model, falling back to the thread already
 * held when the reload returns null, and then redraw it with DrawMessages. The shared _isRunning
 * flag makes loading, refreshing and reply navigation return at once while another of them is
 * underway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using TrainingSystem.Domain.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactViewMessagePage : ExtendedContentPage
    {
        private bool _isRunning;
        private IEnumerable<Course> _courses;

        private Conversation conversation { get; set; }
        private TrainingCoordinator trainingCoordinator { get; set; }
        private AuthUser User { get; set; }

        private List<string> courseList;
        private ContactViewMessageViewModel _viewModel;
        bool _isRefreshing;
        /// <summary>
        /// Raises PropertyChanged so that bindings see the change; the page itself is the
        /// RefreshView's binding context.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        ICommand _refreshCommand;
        /// <summary>
        /// Created on first access and cached, so every read returns the same command instance.
        /// </summary>
        public ICommand RefreshCommand =>
            _refreshCommand ?? (_refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
        async Task ExecuteRefreshCommand()
        {
            if (_isRunning)
                return;

            _isRunning = true;
            RefreshView.IsRefreshing = true;
            // The old posts are removed before the await, so the list stays empty while the reload
            // runs.
            ContentLayout.Children.Clear();
            // Keep the subject id before clearing the conversation, since the reload needs it; a
            // failed reload (null) keeps and draws the thread already held.
            var subjectId = conversation.SubjectId;
            var thread = conversation;
            conversation = null;
            conversation = await _viewModel.GetConversationById(subjectId) ?? thread;
            DrawMessages(conversation);
            RefreshView.IsRefreshing = false;
            _isRunning = false;
        }

        public ContactViewMessagePage()
        {
            InitializeComponent();
        }
		
        public ContactViewMessagePage(AuthUser user, Conversation thread, TrainingCoordinator coordinator = null)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
			
            User = user;

            // remove back button and title and add reply button to page
            var pageContent = PageLayout.Children.ToArray();

            PageLayout.Children.Clear();
            var viewTitle = TextButtonBackTitleView(Title, "Reply");
            viewTitle.textButton.Clicked += ReplyButtonClicked;
            PageLayout.Children.Add(viewTitle.view);
            for (var i = 0; i < pageContent.Length; i++)
                PageLayout.Children.Add(pageContent[i]);

            // The view model is both the page's binding context and the source of every
            // conversation reload.
            BindingContext = _viewModel = new ContactViewMessageViewModel(user);
            conversation = new Conversation();
            conversation = thread;
            trainingCoordinator = coordinator;

            // The RefreshView is bound to the page rather than the view model, so that it finds
            // IsRefreshing and RefreshCommand here.
            RefreshView.BindingContext = this;
            RefreshView.Command = RefreshCommand;
        }

        protected override async void OnAppearing()
        {
            if (_isRunning)
                return;

            _isRunning = true;

            try
            {
                // With no thread, as after the parameterless constructor, nothing is loaded or
                // drawn.
                if (conversation != null)
                {
                    var subjectId = conversation.SubjectId;
                    var thread = conversation;
                    RefreshView.IsRefreshing = true;
                    ContentLayout.Children.Clear();
                    conversation = null;
                    // A failed reload (null) keeps and draws the thread already held.
                    conversation = await _viewModel.GetConversationById(subjectId) ?? thread;
                    DrawMessages(conversation);
                    RefreshView.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                // A failed load is swallowed. Only the spinner is reset, and the content cleared
                // above stays empty.
                var message = ex.Message;
                RefreshView.IsRefreshing = false;
            }

            _isRunning = false;
        }

        /// <summary>
        /// Turns any exception from the view-model load into a null result.
        /// </summary>
        async Task<Conversation> RefreshConversation(string id)
        {
            try
            {
                return await _viewModel.GetConversationById(id);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                return null;
            }
        }

        void DrawMessages(Conversation conversation)
        {
            ContentLayout.Children.Clear();
            var items = new List<MessageItem>();

            // Each exchange entry adds up to two items: the question, credited to "You", and the
            // response, credited to the coordinator. Both carry the question's DateSubmitted.
            foreach (var question in conversation.Exchange)
            {
                if (!string.IsNullOrEmpty(question.Question))
                {
                    var messageItem = new MessageItem("You", question.Question, question.DateSubmitted);
                    items.Add(messageItem);
                }

                if (string.IsNullOrEmpty(question.Response)) 
                    continue;

                // With no coordinator given, responses show an empty sender name.
                var coordinator = trainingCoordinator != null ? $"{trainingCoordinator.FirstName} {trainingCoordinator.LastName}" : "";
                var response = new MessageItem(coordinator, question.Response, question.DateSubmitted);
                items.Add(response);
            }
            // Reversing puts the last-added item first. For example, entries Q1/R1 then Q2 give
            // [Q1,R1,Q2], which becomes [Q2,R1,Q1].
            items.Reverse();

            for (var i = 0; i < items.Count; i++)
            {
                // In that example, Q2 at index 0 gets "MOST RECENT MESSAGE" and Q1 at index 2 gets
                // "YOUR ORIGINAL MESSAGE". A single item matches the first test only, so it gets
                // "MOST RECENT MESSAGE".
                var label = i == 0 ? "MOST RECENT MESSAGE" : i == items.Count - 1 ? "YOUR ORIGINAL MESSAGE" : "";

                var messagePost = new ContactMessagePost(items[i].Sender, items[i].Date.ToString("MM/dd/yy"), items[i].Message, label);
                // Posts alternate their background by even and odd index.
                messagePost.SetBackgroundColor(i % 2 == 0);
                ContentLayout.Children.Add(messagePost);
            }
        }

        private async void ReplyButtonClicked(object sender, EventArgs e)
        {
            if (_isRunning)
                return;

            _isRunning = true;
            courseList = new List<string>();
            // The thread's subject is passed as the only entry of the course array, together with
            // the conversation.
            courseList.Add(conversation.Subject);

            await Navigation.PushAsync(new ContactSendPage(User, true, trainingCoordinator, courseList.ToArray(), conversation));
            // The flag clears once PushAsync completes, which is when the send page has been
            // pushed, not when it is closed.
            _isRunning = false;
        }
    }
}
