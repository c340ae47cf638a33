using System;
using System.Collections.Generic;
using System.Linq;
using Device;
using Xamarin.Essentials;
using Xunit;
using static MilaTor.Tests.Person;

namespace MilaTor.Tests
{
    /// <summary>
    /// J8-J16 on the device: guides, profile changes, contacting a trainer. Users erin (profile),
    /// fiona (new messages), gina (history), hank (reply), ivan (delete) and nadia (a trainer no
    /// longer listed) are only used here.
    /// </summary>
    [Collection("server")]
    public class ProfileContactJobsTests
    {
        public ProfileContactJobsTests(ServerFixture fixture) { }

        static List<string> Lines() => Screen.Render().Split(Environment.NewLine).ToList();

        static void SignIn(string user, string password)
        {
            Person.SignIn(user, password);
            Assert.Equal("== My Courses ==", Lines()[0]);
        }

        static List<string> ChangeUsername(string name)
        {
            Screen.Type("New Username", name);
            Screen.Type("Confirm Username", name);
            Screen.Tap("CHANGE USERNAME");
            var screen = Lines();
            Screen.Tap("Dismiss");
            return screen;
        }

        static List<string> ChangePassword(string current, string next, string confirm)
        {
            Screen.Type("Current Password", current);
            Screen.Type("New Password", next);
            Screen.Type("Confirm Password", confirm);
            Screen.Tap("CHANGE PASSWORD");
            var screen = Lines();
            Screen.Tap("Dismiss");
            return screen;
        }

        static void OpenHistory(string user, string password)
        {
            SignIn(user, password);
            Menu("Contact Trainer");
            Screen.Tap("View Previous Messages");
        }

        [Fact]
        public void J8_Guide_for_new_learners_loads_the_guide_from_the_servers_list()
        {
            SignIn("erin", "Northwind11!");
            Menu("Guide for New Learners");
            Assert.Contains("web: https://training.example/guides/NewLearnerGuide.pdf", Lines());
            SignOut();
        }

        [Fact]
        public void J9_Technical_support_loads_the_support_page_and_opens_mailto_links()
        {
            SignIn("erin", "Northwind11!");
            Menu("Technical Support");
            Assert.Contains("web: https://training.example/support/index.html", Lines());
            Screen.Navigate("mailto:support@helpdesk.example");
            var screen = Lines();
            Assert.Contains("* uri: mailto:support@helpdesk.example", screen);
            Assert.Contains("web: https://training.example/support/index.html", screen);
            SignOut();
        }

        [Fact]
        public void J10_Changed_username_is_saved_and_signs_in()
        {
            SignIn("erin", "Northwind11!");
            Menu("Profile");
            Assert.Contains("Save Successful!", ChangeUsername("erin.w"));
            SignOut();
            SignIn("erin.w", "Northwind11!");
            Menu("Profile");
            Assert.Contains("Save Successful!", ChangeUsername("erin"));
            SignOut();
        }

        [Fact]
        public void J11_Changed_password_is_saved_the_token_renewed_and_the_old_password_refused()
        {
            SignIn("erin", "Northwind11!");
            Menu("Profile");
            var screen = ChangePassword("Northwind11!", "Northwind21!", "Northwind21!");
            Assert.Contains("Your password has been updated", screen);
            // The renewed token still reads the user's trainers.
            Menu("Contact Trainer");
            Screen.Tap("Select Trainer to Message");
            Assert.Contains("[ Carla Jensen ]", Lines());
            Screen.Tap("back_icon");
            SignOut();

            Screen.Type("Username", "erin");
            Screen.Type("Password", "Northwind11!");
            Screen.Tap("SIGN IN");
            Assert.Equal("== Login ==", Lines()[0]);
            Screen.Tap("Dismiss");
            SignIn("erin", "Northwind21!");
            Menu("Profile");
            Assert.Contains("Your password has been updated", ChangePassword("Northwind21!", "Northwind11!", "Northwind11!"));
            SignOut();
        }

        [Fact]
        public void J12_Message_to_a_trainer_is_sent_and_stored()
        {
            SignIn("fiona", "Northwind12!");
            Menu("Contact Trainer");
            Screen.Tap("Select Trainer to Message");
            Screen.Tap("Carla Jensen");
            Assert.Contains("Subject: Class: <> (Hazard Communication | Technical Issue | Other)", Lines());
            Screen.Pick("Subject", "Hazard Communication");
            Screen.Type("Your Message Here...", "Which labels must a secondary container carry?");
            Screen.Tap("SEND");
            var screen = Lines();
            Assert.Contains("Message Sent!", screen);
            Assert.Contains("Your message has been sent to Carla Jensen.", screen);
            // The thread is read back from the server.
            Screen.Tap("View Message Thread");
            screen = Lines();
            Assert.Equal("== Message Thread ==", screen[0]);
            Assert.Contains("Which labels must a secondary container carry?", screen);
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void J13_History_lists_the_users_conversations_newest_first()
        {
            OpenHistory("gina", "Northwind13!");
            var screen = Lines();
            int newer = screen.IndexOf("[ " + new DateTime(2026, 11, 10).ToString("d") + " :: Technical Issue :: Carla Jensen ]");
            int older = screen.IndexOf("[ " + new DateTime(2026, 10, 6).ToString("d") + " :: Hazard Communication :: David Okafor ]");
            Assert.True(newer > 0 && older > newer, string.Join("\n", screen));
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void J14_Conversation_shows_its_questions_and_answers_in_order()
        {
            OpenHistory("gina", "Northwind13!");
            Screen.Tap(":: Hazard Communication ::");
            var messages = Lines().Where(l => l.EndsWith("?") || l.EndsWith(".")).ToList();
            Assert.Equal(new[]
            {
                "Yes, its quiz counts for a third of the score.",
                "Does module 2 count towards my score?",
                "They are linked in module 2 of the course.",
                "Where do I find the safety data sheets?",
            }, messages);
            Screen.Tap("back_icon");
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void J15_Reply_is_appended_to_the_conversation()
        {
            OpenHistory("hank", "Northwind14!");
            Screen.Tap(":: Other ::");
            Screen.Tap("REPLY");
            Screen.Type("Your Message Here...", "Does that include my phone?");
            Screen.Tap("SEND");
            Assert.Contains("Message Sent!", Lines());
            Screen.Tap("View Message Thread");
            var screen = Lines();
            Assert.Equal("== Message Thread ==", screen[0]);
            Assert.Equal("Does that include my phone?", screen[screen.IndexOf("MOST RECENT MESSAGE") + 3]);
            Assert.Contains("Can I take the course at home?", screen);
            Screen.Tap("back_icon");
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void J16_Answered_conversations_are_deleted_after_confirmation()
        {
            OpenHistory("ivan", "Northwind15!");
            Screen.Tap("kebob_icon");
            Screen.Tap("Delete Message(s)");
            Screen.Tap(":: Workplace Safety Fundamentals ::");
            Screen.Tap(":: Other ::");
            Screen.Tap("DELETE");
            Assert.Contains("Deleting these message(s) is permanent, are you sure?", Lines());
            Screen.Tap("Delete");
            // Only the answered one goes; a new visit reads the list from the server.
            Screen.Tap("back_icon");
            Screen.Tap("View Previous Messages");
            var screen = Lines();
            Assert.DoesNotContain(screen, l => l.Contains(":: Workplace Safety Fundamentals ::"));
            Assert.Contains(screen, l => l.Contains(":: Other :: David Okafor"));
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void Profile_refuses_mismatches_a_wrong_current_password_and_out_of_range_passwords()
        {
            SignIn("erin", "Northwind11!");
            Menu("Profile");
            Screen.Type("New Username", "erin.a");
            Screen.Type("Confirm Username", "erin.b");
            Screen.Tap("CHANGE USERNAME");
            Assert.Contains("The new username and confirmation username do not match.", Lines());
            Screen.Tap("Dismiss");
            Assert.Contains("Your current password is incorrect.", ChangePassword("Wrongpass1!", "Northwind21!", "Northwind21!"));
            Assert.Contains("The new password and confirmation password do not match.", ChangePassword("Northwind11!", "Northwind21!", "Northwind22!"));
            Screen.Type("New Password", "Short1!");
            Screen.Type("Confirm Password", "Short1!");
            Assert.Contains("[ CHANGE PASSWORD ] (off)", Lines());
            Screen.Type("New Password", "Muchtoolongpass1!");
            Screen.Type("Confirm Password", "Muchtoolongpass1!");
            Assert.Contains("[ CHANGE PASSWORD ] (off)", Lines());
            SignOut();
            SignIn("erin", "Northwind11!");
            SignOut();
        }

        [Fact]
        public void Send_refuses_an_empty_message_or_no_subject_and_a_refused_send_is_not_reported_sent()
        {
            SignIn("fiona", "Northwind12!");
            Menu("Contact Trainer");
            Screen.Tap("Select Trainer to Message");
            Screen.Tap("Carla Jensen");
            Screen.Tap("SEND");
            Assert.Contains("A message is required.", Lines());
            Screen.Tap("Dismiss");
            Screen.Type("Your Message Here...", "Hello");
            Screen.Tap("SEND");
            Assert.Contains("A subject is required.", Lines());
            Screen.Tap("Dismiss");
            // The server refuses a blank message.
            Screen.Pick("Subject", "Other");
            Screen.Type("Your Message Here...", "   ");
            Screen.Tap("SEND");
            var screen = Lines();
            Assert.DoesNotContain("Message Sent!", screen);
            Assert.Contains("There was an issue sending your message to Carla Jensen.", screen);
            Screen.Tap("Back to Contact");
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void Send_offline_card_is_dismissed_and_a_later_card_leaves_the_page()
        {
            SignIn("fiona", "Northwind12!");
            Menu("Contact Trainer");
            Screen.Tap("Select Trainer to Message");
            Screen.Tap("Carla Jensen");
            Screen.Type("Your Message Here...", "Hello");
            Screen.Network(false);
            Screen.Tap("SEND");
            Screen.Tap("Dismiss");
            var dismissed = Lines();
            Screen.Tap("SEND");
            Screen.Network(true);
            Assert.DoesNotContain("Connection Error", dismissed);
            // Back online, with no subject picked: the subject card replaces the connection card.
            Screen.Tap("SEND");
            var screen = Lines();
            Assert.Contains("A subject is required.", screen);
            Assert.Contains("Your Message Here...: [Hello]", screen);
            Assert.DoesNotContain("Connection Error", screen);
            Screen.Tap("Dismiss");
            Screen.Tap("back_icon");
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void History_without_messages_says_so()
        {
            OpenHistory("erin", "Northwind11!");
            Assert.Contains("You have no messages at this time.", Lines());
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void History_lists_a_conversation_whose_trainer_is_no_longer_listed_and_refreshes_after_opening_it()
        {
            OpenHistory("nadia", "Northwind31!");
            Screen.Tap(":: Fire Extinguisher Use ::");
            Assert.Contains("A CO2 extinguisher, class C.", Lines());
            Screen.Tap("back_icon");
            Screen.Refresh();
            var screen = Lines();
            Assert.DoesNotContain("(refreshing)", screen);
            Assert.Contains(screen, l => l.Contains(":: Fire Extinguisher Use ::"));
            Screen.Tap("back_icon");
            SignOut();
        }

        [Fact]
        public void Guide_offline_falls_back_to_the_bundled_guide()
        {
            SignIn("erin", "Northwind11!");
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                Menu("Guide for New Learners");
                Assert.Contains("web: file:///android_asset/pdfjs/web/viewer.html?file=file%3A%2F%2F%2Fandroid_asset%2FBalance-NewLearnerGuide_V3.pdf", Lines());
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
            SignOut();
        }
    }
}
