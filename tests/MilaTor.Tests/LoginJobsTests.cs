using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Common.Configuration;
using Device;
using MilaTor.Droid;
using Microsoft.Extensions.DependencyInjection;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using Xunit;
using static MilaTor.Tests.Person;

namespace MilaTor.Tests
{
    /// <summary>J1-J7: sign in and out, login help, forgotten username, password reset, terms of use, side menu; on the device.</summary>
    [Collection("server")]
    public class LoginJobsTests
    {
        public LoginJobsTests(ServerFixture fixture) { }

        static ITokenBuilder Token => ConfigurationConstants.DI.GetService<ITokenBuilder>();

        /// <summary>What the server prints (the e-mails and texts it sends) while the action runs.</summary>
        static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        /// <summary>Asks the server for a PIN by the ticked medium; the PIN it prints.</summary>
        static string SendPin(string user, string medium)
        {
            Screen.Tap("Forgot Username / Password?");
            Screen.Tap("Reset Password");
            Screen.Type("Username/Email", user);
            Screen.Tap("SEND NOW");
            Assert.Contains(medium, Screen.Render());
            Screen.Check(medium);
            return Regex.Match(Printed(() => Screen.Tap("SEND NOW")), @"your Northwind Training PIN is (\d{6})").Groups[1].Value;
        }

        [Fact]
        public void J1_sign_in_shows_my_courses_with_the_menu_and_subscribes_the_push_endpoint()
        {
            Screen.NewToken("j1-token");
            string printed = Printed(() => SignIn("alice", "Northwind1!"));
            Screen.Tap("menu_icon");
            string screen = Screen.Render();
            Assert.Contains("== My Courses ==", screen);
            Assert.Contains("[ Log Out ]", screen);
            Assert.Contains("[Training] Push endpoint of alice: " + MainApplication.AWSEndpoint, printed);
            Screen.Tap("Log Out");
            SignedOut();
        }

        [Fact]
        public async Task J2_sign_out_revokes_the_token_and_the_next_user_gets_his_own()
        {
            SignIn("alice", "Northwind1!");
            string token = (await Token.SetOrGetTokenAsync()).AccessToken;
            SignOut();
            Assert.StartsWith("== Login ==", Screen.Render());
            var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            HttpStatusCode status = HttpStatusCode.OK;
            for (int i = 0; i < 50 && status != HttpStatusCode.Unauthorized; i++, Thread.Sleep(100))
            {
                status = (await client.GetAsync("http://127.0.0.1:5210/api/User/Currentuser")).StatusCode;
            }
            Assert.Equal(HttpStatusCode.Unauthorized, status);

            SignIn("bob", "Northwind6!");
            Assert.Equal("SiteId:6|StudentId:6001", Token.CurrentUserId);
            SignOut();
        }

        [Fact]
        public void J3_the_help_page_opens_its_phone_and_email_links()
        {
            Screen.Tap("Forgot Username / Password?");
            Screen.Tap("1-800-555-0100");
            Screen.Tap("support@helpdesk.example");
            string screen = Screen.Render();
            Assert.Contains("* uri: tel:1-800-555-0100", screen);
            Assert.Contains("* uri: mailto:support@helpdesk.example", screen);
            Screen.Back();
        }

        [Fact]
        public void J4_forgot_username_sends_the_username_to_the_address()
        {
            Screen.Tap("Forgot Username / Password?");
            Screen.Tap("Forgot Username");
            Screen.Type("Enter Email Address", "bob.tanaka@example.com");
            string printed = Printed(() => Screen.Tap("SEND NOW"));
            Assert.Contains("Request Sent" + Environment.NewLine + "Check your email for your login information.", Screen.Render());
            Assert.Contains("E-mail to bob.tanaka@example.com: your Northwind Training username is bob", printed);
            Screen.Tap("Dismiss");
            Assert.StartsWith("== Login ==", Screen.Render());
        }

        [Fact]
        public void J5_reset_password_with_the_PIN_texted_then_only_the_new_password_signs_in()
        {
            string pin = SendPin("carol", "Phone: ***-***-4455");
            Assert.Contains("A temporary PIN has been sent to the phone number", Screen.Render());
            Screen.Type("PIN", pin);
            Screen.Tap("CONTINUE");
            Screen.Type("New Password", "Renewed22!");
            Screen.Type("Confirm Password", "Renewed22!");
            Screen.Tap("SAVE");
            Assert.StartsWith("== Login ==", Screen.Render());

            SignIn("carol", "Northwind2!");
            Assert.Contains("Username or Password are incorrect", Screen.Render());
            Screen.Tap("Dismiss");
            SignIn("carol", "Renewed22!");
            Assert.Contains("== My Courses ==", Screen.Render());
            // Carol's password is put back for the other tests that sign her in.
            Screen.Tap("menu_icon");
            Screen.Tap("Profile");
            Screen.Type("Current Password", "Renewed22!");
            Screen.Type("New Password", "Northwind2!");
            Screen.Type("Confirm Password", "Northwind2!");
            Screen.Tap("CHANGE PASSWORD");
            Assert.Contains("Your password has been updated", Screen.Render());
            Screen.Tap("Dismiss");
            SignOut();
        }

        [Fact]
        public void J6_terms_of_use_shows_the_text()
        {
            Screen.Tap("Terms of Use");
            string screen = Screen.Render();
            Assert.Contains("== Terms of Use ==", screen);
            Assert.Contains("By signing in to the Northwind Training Center app you agree", screen);
            Screen.Back();
        }

        [Fact]
        public void J7_every_menu_entry_opens_its_page_and_site_6_has_no_Contact_Trainer()
        {
            SignIn("alice", "Northwind1!");
            foreach (string entry in new[] { "Contact Trainer", "Guide for New Learners", "Technical Support", "Manage Downloads", "Profile", "My Courses" })
            {
                Screen.Tap("menu_icon");
                Screen.Tap(entry);
                Assert.StartsWith("== " + entry + " ==", Screen.Render());
            }
            SignOut();

            SignIn("bob", "Northwind6!");
            Screen.Tap("menu_icon");
            string menu = Screen.Render();
            Assert.Contains("[ Technical Support ]", menu);
            Assert.DoesNotContain("Contact Trainer", menu);
            Screen.Tap("Log Out");
            SignedOut();
        }

        [Fact]
        public void Sign_in_marks_empty_fields_and_refuses_a_wrong_password_and_no_network()
        {
            Screen.Tap("SIGN IN");
            Assert.Contains("Username is required: []", Screen.Render());
            Screen.Type("Username", "alice");
            Screen.Tap("SIGN IN");
            Assert.Contains("Password is required: []", Screen.Render());

            Screen.Type("Password", "Northwind9!");
            Screen.Tap("SIGN IN");
            Assert.Contains("Unauthorized" + Environment.NewLine + "Username or Password are incorrect, please check your credentials and try again.", Screen.Render());
            Screen.Tap("Dismiss");

            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            try
            {
                Screen.Tap("SIGN IN");
                Assert.Contains("Connection Error" + Environment.NewLine + "You are not currently connected to the internet", Screen.Render());
                Screen.Tap("Dismiss");
            }
            finally
            {
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            }
            Screen.Type("Username", "");
            Screen.Type("Password", "");
        }

        [Fact]
        public void Forgot_username_refuses_empty_malformed_and_unknown_addresses()
        {
            Screen.Tap("Forgot Username / Password?");
            Screen.Tap("Forgot Username");
            Screen.Tap("SEND NOW");
            Assert.Contains("Please enter your email address: []", Screen.Render());
            Screen.Type("Enter Email Address", "bob.tanaka@");
            Screen.Tap("SEND NOW");
            Assert.Contains("Error" + Environment.NewLine + "That email is invalid.", Screen.Render());
            Screen.Tap("Dismiss");
            Screen.Type("Enter Email Address", "nobody@example.com");
            Screen.Tap("SEND NOW");
            Assert.Contains("Error" + Environment.NewLine + "User was not found.", Screen.Render());
            Screen.Back();
            Screen.Back();
        }

        [Fact]
        public void Recovery_without_network_keeps_the_connection_card_and_its_page()
        {
            const string offline = "You are not currently connected to the internet, please check your connection and try again.";
            Screen.Tap("Forgot Username / Password?");
            Screen.Tap("Forgot Username");
            Screen.Type("Enter Email Address", "bob.tanaka@example.com");
            Screen.Network(false);
            Screen.Tap("SEND NOW");
            Screen.Network(true);
            string screen = Screen.Render();
            Assert.Contains(offline, screen);
            Assert.DoesNotContain("User was not found.", screen);
            Screen.Tap("Dismiss");
            Screen.Back();

            Screen.Tap("Reset Password");
            Screen.Type("Username/Email", "alice");
            Screen.Network(false);
            Screen.Tap("SEND NOW");
            Screen.Network(true);
            screen = Screen.Render();
            Assert.Contains(offline, screen);
            Assert.DoesNotContain("Please verify your entry", screen);
            Screen.Tap("Dismiss");
            Screen.Tap("SEND NOW");
            Screen.Check("Email: a**********o@example.com");
            Screen.Network(false);
            Screen.Tap("SEND NOW");
            Screen.Network(true);
            screen = Screen.Render();
            Assert.Contains(offline, screen);
            Assert.DoesNotContain("Enter your Temporary Pin", screen);
            Screen.Back();
            Screen.Back();
        }

        [Fact]
        public void Reset_password_refuses_unknown_users_empty_or_wrong_PINs_mismatches_and_a_second_request()
        {
            Screen.Tap("Forgot Username / Password?");
            Screen.Tap("Reset Password");
            Screen.Tap("SEND NOW");
            Assert.Contains("The email address or user name is required.", Screen.Render());
            Screen.Tap("Dismiss");
            Screen.Type("Username/Email", "nobody");
            Screen.Tap("SEND NOW");
            Assert.Contains("Please verify your entry or contact your training coordinator.", Screen.Render());
            Screen.Back();
            Screen.Back();

            string pin = SendPin("dave.okafor@example.com", "Email: d*********r@example.com");
            Screen.Type("PIN", pin);
            Screen.Type("PIN", "");
            Screen.Tap("CONTINUE");
            Assert.Contains("A pin number is required.", Screen.Render());
            Screen.Tap("Dismiss");
            Screen.Type("PIN", pin == "000000" ? "111111" : "000000");
            Screen.Tap("CONTINUE");
            Screen.Type("New Password", "Renewed33!");
            Screen.Type("Confirm Password", "Renewed34!");
            Screen.Tap("SAVE");
            Assert.Contains("The new password and confirmation password do not match.", Screen.Render());
            Screen.Tap("Dismiss");
            Screen.Type("Confirm Password", "Renewed33!");
            Screen.Tap("SAVE");
            Assert.Contains("There was an error processing your request.", Screen.Render());
            Screen.Tap("Dismiss");

            Screen.Back();
            Screen.Tap("SEND NOW");
            Assert.Contains("Password can only be reset once every 20 minutes.", Screen.Render());
            Screen.Back();
            Screen.Back();
            Assert.StartsWith("== Login ==", Screen.Render());
        }
    }
}
