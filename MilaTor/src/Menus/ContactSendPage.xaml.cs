/*
 * Lets the signed-in user write a message to one training coordinator, either opening a new
 * conversation on a course chosen from a picker or adding to an existing conversation. The
 * constructor rebuilds the page with a title bar whose Send button runs SendButtonClicked. That
 * handler checks the input, the network and the server, then passes a ConversationQuestionAnswer
 * to the view model. Each outcome appears as one overlay card, held in notificationCard inside
 * FullLayout, and the card's buttons either dismiss it or rearrange the navigation stack. The
 * isRunning flag blocks a second send while one is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MilaTor.Resources;
using TrainingSystem.Domain.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MilaTor.Scripts;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using MilaTor.ViewModels;
using Xamarin.Essentials;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactSendPage : ExtendedContentPage
    {
        /// <summary>
        /// Signed-in user, handed to the view model and to every page this one pushes.
        /// </summary>
        AuthUser User { get; set; }

        /// <summary>
        /// Either the conversation passed in or a new empty Conversation; the reply path sends its
        /// Subject.
        /// </summary>
        Conversation conversation;

        /// <summary>
        /// Starts as the passed conversation, or null for a new message, and is replaced by each
        /// successful send response. Whenever it is non-null, SendButtonClicked takes the reply
        /// path, so a second Send after a first successful new message also goes that way.
        /// </summary>
        Conversation currentConversation;

        string[] courses { get; set; }
        /// <summary>
        /// The one overlay card currently in FullLayout, or null; each handler removes the old card
        /// before adding a new one, so at most one card shows.
        /// </summary>
        View notificationCard;
        TrainingCoordinator recipient;

        /// <summary>
        /// Derived from the main page size at construction: a page 900 high and 400 wide gives
        /// _notyHeight 200 (900 / 4.5) and _notyWidth 390 (400 * .975).
        /// </summary>
        double _height,
            _width,
            _notyHeight,
            _notyWidth;

        /// <summary>
        /// When true, the sent card's button labels are split over two lines so they fit.
        /// </summary>
        bool isSmallDevice = false;

        /// <summary>
        /// Re-entry guard for SendButtonClicked; every exit path, including the catch, sets it back
        /// to false.
        /// </summary>
        bool isRunning = false;

        ContactSendMessageViewModel _viewModel = null;
        /// <summary>
        /// Requires a non-null _conversation when isReply is true, because its Subject is read for
        /// the reply header; courses fills the subject picker.
        /// </summary>
        public ContactSendPage(AuthUser user, bool isReply, TrainingCoordinator _recipient, string[] courses, Conversation _conversation = null)
        {

            InitializeComponent();

            Title = "Compose Message";

            NavigationPage.SetHasNavigationBar(this, false);

            _height = Application.Current.MainPage.Height;
            _width = Application.Current.MainPage.Width;
            _notyHeight = _height / 4.5;
            _notyWidth = _width * .975;
            // DeviceDisplay heights are in physical pixels: an 854-pixel Android screen counts as
            // small, as does a 1136-pixel iOS screen, while a 1334-pixel iOS screen does not.
            if (DeviceDisplay.MainDisplayInfo.Height < 900 || (Device.RuntimePlatform == "iOS" && DeviceDisplay.MainDisplayInfo.Height < 1200))
            {
                isSmallDevice = true;
            }
            if (_conversation != null)
            {
                currentConversation = _conversation;

            }


            // The XAML children are copied out and cleared so the title bar can go first; they are
            // then re-added in their original order.
            var layoutChildren = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();

            var title = TextButtonBackTitleView(Title, "Send");
            // The only place the send handler is attached.
            title.textButton.Clicked += SendButtonClicked;
            PageLayout.Children.Add(title.view);
            for (int i = 0; i < layoutChildren.Length; i++)
            {
                PageLayout.Children.Add(layoutChildren[i]);
            }

           
            recipient = _recipient;
            RecipientText.Text = "To: " + string.Format("{0} {1}", _recipient.FirstName, _recipient.LastName);

            // A reply shows the fixed subject text and hides the picker; a new message shows the
            // picker instead, so exactly one of the two is visible.
            ReplySubjectText.IsVisible = isReply;
            SubjectPicker.PickerObject.ItemsSource = courses;
            if (isReply)
            {
                ReplySubjectText.Text = currentConversation.Subject;
            }
            SubjectPicker.IsVisible = !isReply;

            if (_conversation != null)
            {
                conversation = _conversation;
            }
            else
            {
                conversation = new Conversation();

            }

            User = user;
            // The view model is both the binding context and the sender of messages, so it also
            // needs the recipient coordinator.
            BindingContext = _viewModel = new ContactSendMessageViewModel(user);
            _viewModel.TrainingCoordinator = _recipient;
        }

        async void SendButtonClicked(object sender, EventArgs e)
        {
            // Ignores taps while a send is still awaiting the network.
            if (isRunning)
            {
                return;
            }
            isRunning = true;
            // An empty message is rejected before any connectivity or server check; its error card
            // replaces any card already shown.
            if (string.IsNullOrEmpty(MessageBox.Text))
            {
                if (notificationCard != null)
                    FullLayout.Children.Remove(notificationCard);
                var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Error, NotificationMessage.ValidationError("message"), "Dismiss",

             DismissButtonClicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);

                isRunning = false;
                return;

            }


            try
            {
                // WiFi alone counts as online, but cellular counts only when Essentials also
                // reports internet access. For example, cellular with NetworkAccess.Local falls
                // through to the internet-connection card.
                var networkConnection = CrossConnectivity.Current.ConnectionTypes;
                var isOnline = networkConnection.Contains(ConnectionType.WiFi) ||
                             (networkConnection.Contains(ConnectionType.Cellular) &&
                               (Connectivity.NetworkAccess == NetworkAccess.Internet));
                if (isOnline)
                {
                    // Checked before building the message; false shows the server-connection card
                    // and sends nothing.
                    var isServerReachable = await IsServerReachableAndRunning();
                    if (isServerReachable)
                    {
                        if (currentConversation != null)
                        {
                            // we are replying to a message!
                            var qa = new ConversationQuestionAnswer();
                            qa.DateSubmitted = DateTime.Now;
                            qa.Question = MessageBox.Text;
                            qa.TrainingCoordinatorId = recipient.Id;
                            // Reuses the existing conversation's subject id so the new question
                            // attaches to that thread.
                            qa.SubjectId = currentConversation.SubjectId;
                            var response = await _viewModel.SendMessage(conversation.Subject, qa);
                            // A null response counts as failure; the view model's ErrorMessage
                            // becomes the exception, and the catch below turns it into the generic
                            // error card.
                            if (response == null) throw new Exception(_viewModel.ErrorMessage);

                            currentConversation = response;
                            if (notificationCard != null)
                                FullLayout.Children.Remove(notificationCard);

                            // Reply cards use the ReplyBack handlers, whereas new-message cards
                            // use CardButton1Clicked and CardButton2Clicked.
                            var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.CustomType("Message Sent!"),
                                                           NotificationMessage.MessageSentNotification(recipient.FirstName, recipient.LastName), "Back to Contact", "View Message Thread", ReplyBackToContacts, ReplyBackToThread);

                            isRunning = false;
                            // Right padding of 12% of the layout width: a 400-wide layout gives
                            // 48.
                            double awidth = FullLayout.Width * .12;
                            card.button1.Padding = new Thickness(0, 0, awidth, 0);
                            notificationCard = card.overlay;
                            FullLayout.Children.Add(notificationCard);

                            return;
                        }
                        

                        // SelectedIndex -1 means no course was picked; this is checked only after
                        // the network checks pass.
                        if (SubjectPicker.PickerObject.SelectedIndex == -1)
                        {
                            if (notificationCard != null)
                                FullLayout.Children.Remove(notificationCard);

                            var card = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.Error, NotificationMessage.ValidationError("subject"), "Dismiss",
                                                           DismissButtonClicked);

                            notificationCard = card.overlay;
                            FullLayout.Children.Add(notificationCard);

                            isRunning = false;
                            return;
                        }
                        var newqa = new ConversationQuestionAnswer();
                        newqa.DateSubmitted = DateTime.Now;
                        newqa.Question = MessageBox.Text;
                        newqa.TrainingCoordinatorId = recipient.Id;
                        // The chosen course string itself is sent as the conversation subject.
                        var select = SubjectPicker.PickerObject.SelectedItem.ToString();
                        var newresponse = await _viewModel.SendMessage(select, newqa);
                        if (newresponse == null) throw new Exception(_viewModel.ErrorMessage);
                        currentConversation = newresponse;

                        if (notificationCard != null)
                            FullLayout.Children.Remove(notificationCard);

                        var card2 = DrawNotificationCard(FullLayout.Height, FullLayout.Width, NotificationType.CustomType("Message Sent!"),
                                                                           NotificationMessage.MessageSentNotification(recipient.FirstName, recipient.LastName), "Back to Contact", "View Message Thread", CardButton1Clicked, CardButton2Clicked);

                        isRunning = false;
                        // Splits the labels at a line break so both buttons fit on narrow screens.
                        if(isSmallDevice)
                        {
                            card2.button1.Text = "Back to\nContact";
                            card2.button2.Text = "View Message\nThread";
                        }

                        notificationCard = card2.overlay;
                        FullLayout.Children.Add(notificationCard);
                        return;

                    }
                    else
                    {
                        // Connection cards go in FullLayout, like the validation and sent cards,
                        // which is where every removal and Dismiss take them from.
                        if (notificationCard != null)
                            FullLayout.Children.Remove(notificationCard);
                        // Sized from PageLayout rather than FullLayout, as are the internet and
                        // catch cards below.
                        var card = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError, NotificationMessage.ServerConnection, "Dismiss",
                                       DismissButtonClicked);
                        notificationCard = card.overlay;
                        FullLayout.Children.Add(notificationCard);


                        isRunning = false;
                        return;
                    }
                }
                else
                {
                    if (notificationCard != null)
                        FullLayout.Children.Remove(notificationCard);

                    var card = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.ConnectionError, NotificationMessage.InternetConnection, "Dismiss",
                                                   DismissButtonClicked);

                    notificationCard = card.overlay;
                    FullLayout.Children.Add(notificationCard);

                    isRunning = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                // The card shows a fixed message naming the recipient rather than the exception
                // text, and its single button pops this page.
                var msg = ex.Message;
                if (notificationCard != null)
                    FullLayout.Children.Remove(notificationCard);

                var card = DrawNotificationCard(PageLayout.Height, PageLayout.Width, NotificationType.Error, NotificationMessage.CustomError(String.Format("There was an issue sending your message to {0} {1}.", recipient.FirstName, recipient.LastName)), "Back to Contact",

                CardButton1Clicked);
                notificationCard = card.overlay;
                FullLayout.Children.Add(notificationCard);

                isRunning = false;
                return;
            }
        }

        /// <summary>
        /// Clearing the field makes the next handler's null check skip a removal.
        /// </summary>
        void DismissButtonClicked(object sender, EventArgs e)
        {
            FullLayout.Children.Remove(notificationCard);
            notificationCard = null;
        }

        /// <summary>
        /// Removes the first ContactSendPage found from the bottom of the stack. If this is the
        /// only one, that is this page, which reveals the thread page beneath it.
        /// </summary>
        void ReplyBackToThread(object sender, EventArgs e)
        {
            FullLayout.Children.Remove(notificationCard);
            notificationCard = null;

            var thread = Navigation.NavigationStack.Where(s => s is ContactSendPage).FirstOrDefault();
            if (thread != null)
            {
                Navigation.RemovePage(thread);
            }

        }

        /// <summary>
        /// Shows the coordinator selection page and then removes a ContactSendPage from the stack;
        /// any exception is only written to the console.
        /// </summary>
        void ReplyBackToContacts(object sender, EventArgs e)
        {
            try
            {

                FullLayout.Children.Remove(notificationCard);
                notificationCard = null;
                var count = Navigation.NavigationStack.Count();
                if (count > 0)
                {
                    for (int i = count; i < count - 1; i++)
                    {
                        if (i != 0)
                        {
                            Navigation.RemovePage(Navigation.NavigationStack[i]);

                        }

                    }

                }

                // PushAsync is not awaited, so the removal below runs straight after the push
                // call.
                Navigation.PushAsync(new ContactSelectTrainerPage(User));

                var nextthread = Navigation.NavigationStack.Where(s => s is ContactSendPage).FirstOrDefault();
                if (nextthread != null)
                {
                    Navigation.RemovePage(nextthread);
                }



            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns to whatever page opened this one.
        /// </summary>
        void CardButton1Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Only reachable from a sent card, so currentConversation is already set from the send
        /// response.
        /// </summary>
        void CardButton2Clicked(object sender, EventArgs e)
        {
            // Each exchange contributes its coordinator response first, tagged with the
            // coordinator id, and then the user's question, tagged "You"; empty parts are skipped.
            var mesglist = new List<MessageItem>();
            if (conversation != null)
            {
                foreach (var i in currentConversation.Exchange)
                {
                    if (!string.IsNullOrEmpty(i.Response))
                    {
                        mesglist.Add(new MessageItem(i.TrainingCoordinatorId, i.Response, i.DateSubmitted));
                    }
                    if (!string.IsNullOrEmpty(i.Question))
                    {
                        mesglist.Add(new MessageItem("You", i.Question, i.DateSubmitted));
                    }
                }
            }
            Navigation.PushAsync(new ContactViewMessagePage(User, currentConversation, recipient));
            // With the pushed page counted on top, Count - 3 is the page two below this one. From
            // [Home, Select, Send, View] it removes Select, and then this page is removed, leaving
            // [Home, View].
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 3]);
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Uses an italic font while the box is empty and the regular font once text is typed; the
        /// Contains checks keep the font from being reassigned on every keystroke.
        /// </summary>
        void MessageBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(MessageBox.Text))
            {
                if (!MessageBox.FontFamily.Contains("Italic"))
                {
                    // iOS takes the bare font name, while Android takes the asset path followed by
                    // '#' and the font name.
                    MessageBox.FontFamily = Device.RuntimePlatform == "iOS" ? "Gotham-BookItalic" : "Fonts/Gotham-BookItalic.otf#Gotham-BookItalic";

                }
            }
            else if (MessageBox.FontFamily.Contains("Italic"))
            {

                MessageBox.FontFamily = Device.RuntimePlatform == "iOS" ? "Gotham-Book" : "Fonts/Gotham-Book.otf#Gotham-Book";

            }
        }

    }
}
