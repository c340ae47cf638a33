using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.SimpleNotificationService.Model;
using Device;
using MilaTor.Droid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MilaTor.Tests
{
    /// <summary>J26 (push messages show notifications) and J27 (push token registered on SNS), on the device.</summary>
    [Collection("server")]
    public class DeviceJobsTests
    {
        public DeviceJobsTests(ServerFixture fixture) { }

        static string Message(string type, string expiration = "12/31/2026 11:59:00 PM")
            => new JObject { ["default"] = JsonConvert.SerializeObject(new NotificationDataModel { FirstName = "Ana", LastName = "Ruiz", NotificationType = type, CourseTitle = "Fire Safety", ExpirationDate = expiration }) }.ToString();

        static async Task<Dictionary<string, string>> Endpoint(string arn)
            => (await MainApplication.SnsClient.GetEndpointAttributesAsync(new GetEndpointAttributesRequest { EndpointArn = arn })).Attributes;

        [Fact]
        public void J26_push_messages_show_their_notification_and_an_unknown_type_goes_to_Crashes()
        {
            Screen.Render();
            Screen.Push(Message("CourseAnnouncement"));
            Screen.Push(Message("CourseReminder"));
            Screen.Push("{\"title\": \"Classes resume\", \"body\": \"Monday 8 am\"}");
            Screen.Push(Message("Survey"));
            string screen = Screen.Render();
            Assert.Contains("* notification: New Course Enrollment: This is a notification from Northwind Training that Ana Ruiz has been enrolled in online training course(s).", screen);
            Assert.Contains("* notification: Course Expiring Soon: This is a reminder that Ana Ruiz only has until 12/31/2026 to complete the following online training course: Fire Safety.", screen);
            Assert.Contains("* notification: Classes resume: Monday 8 am", screen);
            Assert.Contains("* crash: Crashes.TrackError Exception: Notification Type Unrecognized {StudentName=Ana Ruiz, NoticeType=Survey", screen);
            Assert.Equal(3, screen.Split("* notification:").Length - 1);
        }

        [Fact]
        public void J26_a_reminder_without_date_or_null_data_shows_nothing_and_goes_to_Crashes()
        {
            Screen.Render();
            Screen.Push(Message("CourseReminder", null));
            Screen.Push("{\"default\": \"null\"}");
            string screen = Screen.Render();
            Assert.DoesNotContain("* notification:", screen);
            Assert.Equal(2, screen.Split("* crash: Crashes.TrackError NullReferenceException").Length - 1);
        }

        [Fact]
        public async Task J27_a_new_token_creates_the_SNS_endpoint_the_same_token_reuses_it()
        {
            Screen.NewToken("j27-token-1");
            string first = MainApplication.AWSEndpoint;
            Assert.Equal("j27-token-1", (await Endpoint(first))["Token"]);
            Assert.Equal("true", (await Endpoint(first))["Enabled"]);

            Screen.NewToken("j27-token-1");
            Assert.Equal(first, MainApplication.AWSEndpoint);

            Screen.NewToken("j27-token-2");
            Assert.NotEqual(first, MainApplication.AWSEndpoint);
            Assert.Equal("j27-token-2", (await Endpoint(MainApplication.AWSEndpoint))["Token"]);
        }

        [Fact]
        public async Task J27_an_endpoint_SNS_disabled_is_enabled_again_by_the_token()
        {
            Screen.NewToken("j27-token-3");
            string arn = MainApplication.AWSEndpoint;
            await MainApplication.SnsClient.SetEndpointAttributesAsync(new SetEndpointAttributesRequest { EndpointArn = arn, Attributes = { ["Enabled"] = "false" } });

            Screen.NewToken("j27-token-3");
            Assert.Equal(arn, MainApplication.AWSEndpoint);
            Assert.Equal("true", (await Endpoint(arn))["Enabled"]);
        }
    }
}
