/*
 * Shows push messages as local notifications and keeps this device registered with Amazon SNS.
 * MainActivity calls InitFirebase, which configures the Firebase push plugin and subscribes two
 * handlers. The receive handler builds a notification in one of two ways: from a JSON payload
 * under the "default" key (an enrollment or expiry reminder), or from plain title and body/message
 * keys. Any failure in that handler is reported to AppCenter Crashes. The token-refresh handler
 * runs RegisterAWSEndpoint, which creates or reuses an SNS platform endpoint and stores its ARN in
 * the static AWSEndpoint. It then rewrites the endpoint's Token and Enabled attributes when they
 * have drifted. Every SNS call goes through one lazily created static client.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;

using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Firebase;

using MilaTor.Resources;
using MilaTor.Scripts;
using MilaTor.Scripts.Firebase;

using Microsoft.AppCenter.Analytics;

using Newtonsoft.Json;

using Plugin.FirebasePushNotification;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;


namespace MilaTor.Droid
{
    [Application]
    public class MainApplication : Application
    {
        /// <summary>
        /// This channel id is created on API 26+ when a message arrives; it is separate from the
        /// plugin's "DefaultChannel" id set in InitFirebase.
        /// </summary>
        public const string PRIMARY_CHANNEL = "default";
        /// <summary>
        /// Backing field for SnsClient; it stays null until the first read.
        /// </summary>
        private static AmazonSimpleNotificationServiceClient _snsClient;

        /// <summary>
        /// ARN of this device's SNS endpoint, which CreateEndpoint takes from the create response
        /// or recovers from the error text. RegisterAWSEndpoint uses it to check and update the
        /// endpoint's attributes.
        /// </summary>
        public static string AWSEndpoint;

        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transer)
          : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Initializes the plugin at application level, before any activity exists;
            // MainActivity initializes it again with its own instance.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this);
        }

        /// <summary>
        /// Each call subscribes another pair of handlers, so calling it twice would post every
        /// message twice.
        /// </summary>
        public void InitFirebase()
        {
            // Notification channels exist only from API 26 (O), so the plugin's default channel id
            // is set only on those versions.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                FirebasePushNotificationManager.DefaultNotificationChannelId = "DefaultChannel";
            }

            FirebaseApp.InitializeApp(Android.App.Application.Context);
            FirebasePushNotificationManager.DefaultNotificationChannelImportance = NotificationImportance.None;
            FirebasePushNotificationManager.Initialize(this, false);

            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                // Filled only for an unrecognized notification type, so that the error report in
                // the catch carries the student and type.
                Dictionary<string, string> properties = new Dictionary<string, string>();

                try
                {
                    NotificationManager notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);
                    var intent = new Intent();
                    var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.CancelCurrent);

                    AndroidX.Core.App.NotificationCompat.Builder builder;

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        // Creating a channel whose id already exists does not fail, so running
                        // this on every message is harmless.
                        NotificationChannel notificationChannel = new NotificationChannel(PRIMARY_CHANNEL, new Java.Lang.String("Primary"), NotificationImportance.High);
                        notificationChannel.LightColor = (int)Android.Graphics.Color.Green;
                        notificationManager.CreateNotificationChannel(notificationChannel);
                        builder = new AndroidX.Core.App.NotificationCompat.Builder(this, PRIMARY_CHANNEL);
                    }
                    else
                    {
                        builder = new AndroidX.Core.App.NotificationCompat.Builder(this);
                    }

                    string notificationTitle = "";
                    string notificationMessage = "";
                    string studentName = "";

                    // A "default" key holds a JSON NotificationDataModel; any other message is
                    // read as plain title and body fields.
                    if (p.Data.ContainsKey("default"))
                    {
                        p.Data.TryGetValue("default", out object notificationData);

                        if (notificationData != null)
                        {
                            NotificationDataModel model = JsonConvert.DeserializeObject<NotificationDataModel>(notificationData.ToString());
                            // Example: FirstName "A" and LastName "B" give "A B".
                            studentName = string.Format("{0} {1}", model.FirstName, model.LastName);

                            // Receipt events go to Analytics only outside production.
                            if (!AppCenterConfiguration.IsProd)
                            {
                                string eventName = "Notification received.";
                                Dictionary<string, string> eventProperties = new Dictionary<string, string>();
                                eventProperties.Add("StudentName", studentName);
                                eventProperties.Add("NoticeType", model.NotificationType);
                                eventProperties.Add("Email", model.CoordinatorEmail);
                                Analytics.TrackEvent(eventName, eventProperties);
                            }

                            if (model.NotificationType == "CourseAnnouncement")
                            {
                                notificationTitle = "New Course Enrollment";
                                notificationMessage = string.Format("This is a notification from Northwind Training that {0} has been enrolled in online training course(s).", studentName);
                            }
                            else if (model.NotificationType == "CourseReminder")
                            {
                                string courseTitle = model.CourseTitle;
                                // Keeps only the text before the first space, so a "date time"
                                // value becomes just its date part. A value without a space is
                                // kept whole.
                                string expirationDate = model.ExpirationDate.Split(' ')[0];
                                notificationTitle = "Course Expiring Soon";
                                notificationMessage = string.Format("This is a reminder that {0} only has until {1} to complete the following online training course: {2}.", studentName, expirationDate, courseTitle);
                            }
                            else
                            {
                                // An unknown type posts nothing. Its details go into properties,
                                // and the throw jumps to the catch, which reports them with the
                                // error.
                                properties.Add("StudentName", studentName);
                                properties.Add("NoticeType", model.NotificationType);
                                properties.Add("Email", model.CoordinatorEmail);
                                throw new Exception("Notification Type Unrecognized");
                            }
                        }
                        else
                        {
                            throw new Exception("Notification Data returned Null");
                        }
                    }
                    else
                    {
                        // When the title, body or message key is missing, the text stays empty,
                        // but the notification is still posted.
                        p.Data.TryGetValue("title", out object titleValue);
                        if (titleValue != null)
                        {
                            notificationTitle = titleValue.ToString();
                        }

                        if (p.Data.Keys.Contains("body"))
                        {
                            // "body" is used ahead of "message" when both are present; the cast
                            // requires the value to be a string.
                            notificationMessage = (string)p.Data["body"];
                        }
                        else if (p.Data.Keys.Contains("message"))
                        {
                            notificationMessage = (string)p.Data["message"];
                        }

                        if (!AppCenterConfiguration.IsProd)
                        {
                            string eventName = "Unknown notification received.";
                            Dictionary<string, string> eventProperties = new Dictionary<string, string>();
                            eventProperties.Add("Title", notificationTitle);
                            eventProperties.Add("Message", notificationMessage);
                            Analytics.TrackEvent(eventName, eventProperties);
                        }
                    }


                    // BigTextStyle lets a long message expand beyond one line.
                    builder.SetContentIntent(pendingIntent)
                        .SetContentTitle(notificationTitle)
                        .SetContentText(notificationMessage)
                        .SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(Context.Resources, Resource.Mipmap.icon))
                        .SetSmallIcon(Resource.Mipmap.icon)
                        .SetStyle(new AndroidX.Core.App.NotificationCompat.BigTextStyle())
                        .SetPriority(AndroidX.Core.App.NotificationCompat.PriorityHigh)
                        .SetColor(0x9C6014)
                        .SetAutoCancel(true);

                    var rnd = new Random();
                    // The id is drawn from 1 to 9998. Notify replaces a shown notification that
                    // has the same id, so a fresh id per message normally adds a new entry.
                    var notificationId = rnd.Next(1, 9999);
                    notificationManager.Notify(notificationId, builder.Build());
                }
                catch (Exception ex)
                {
                    // Every failure in the handler ends here, including the deliberate throws
                    // above, so a bad message is reported instead of escaping the event.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }

            };

            // The handler returns before registration finishes, because RegisterAWSEndpoint is
            // async void.
            CrossFirebasePushNotification.Current.OnTokenRefresh += async (s, p) =>
            {
                this.RegisterAWSEndpoint();
            };
        }

        /// <summary>
        /// Because it is async void, its exceptions cannot reach the caller, so the outer catch
        /// writes them to the console. The steps are: create or reuse the endpoint, read its
        /// attributes, then correct Token and Enabled if needed.
        /// </summary>
        internal async void RegisterAWSEndpoint()
        {
            string deviceToken = CrossFirebasePushNotification.Current.Token;
            try
            {
                Console.WriteLine("Create our Endpoint");
                await CreateEndpoint(deviceToken);

                bool requiresUpdate = false;
                try
                {
                    Console.WriteLine("Confirm AWS is fine");
                    var TestRequest = new GetEndpointAttributesRequest
                    {
                        EndpointArn = MainApplication.AWSEndpoint
                    };

                    CancellationTokenSource cancelToken = new CancellationTokenSource();
                    var response = await MainApplication.SnsClient.GetEndpointAttributesAsync(TestRequest, cancelToken.Token);

                    // The comparison runs only when both attributes are present; otherwise
                    // requiresUpdate stays false. Example: the Token matches but Enabled reads
                    // "false", so the update below runs.
                    if (response.Attributes.ContainsKey("Token") && response.Attributes.ContainsKey("Enabled"))
                    {
                        requiresUpdate = !response.Attributes["Token"].Equals(deviceToken) || !response.Attributes["Enabled"].ToLower().Equals("true");
                    }
                }
                catch (NotFoundException testException)
                {
                    // A missing endpoint is created again. requiresUpdate keeps its false value
                    // here, so no attribute update follows on this path.
                    Console.WriteLine("Remake endpoint");
                    await this.CreateEndpoint(deviceToken);
                }

                if (requiresUpdate)
                {
                    Console.WriteLine("Need to Update AWS Endpoint");
                    SetEndpointAttributesRequest request = new SetEndpointAttributesRequest
                    {
                        EndpointArn = MainApplication.AWSEndpoint
                    };

                    request.Attributes.Add("Token", deviceToken);
                    // Writes the current token and turns the endpoint back on in a single request.
                    request.Attributes.Add("Enabled", "true");

                    CancellationTokenSource cancellationToken = new CancellationTokenSource();
                    var resp = await MainApplication.SnsClient.SetEndpointAttributesAsync(request, cancellationToken.Token);
                    Console.WriteLine(resp.HttpStatusCode);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Sets AWSEndpoint on success. SNS refuses a duplicate registration of the same token with
        /// InvalidParameterException, whose message names the existing ARN, and the catch recovers
        /// that ARN.
        /// </summary>
        private async Task CreateEndpoint(string deviceToken)
        {
            try
            {
                var token = CrossFirebasePushNotification.Current.Token;
                var response = await MainApplication.SnsClient.CreatePlatformEndpointAsync(new CreatePlatformEndpointRequest
                {
                    Token = token,
                    PlatformApplicationArn = AWSConfiguration.PlatformArn
                });



                // An empty ARN leaves the previously stored AWSEndpoint in place.
                if (!string.IsNullOrEmpty(response.EndpointArn))
                {
                    Console.WriteLine("Endpoint ARN: " + response.EndpointArn);
                    MainApplication.AWSEndpoint = response.EndpointArn;
                }
            }
            catch (InvalidParameterException ex)
            {
                Console.WriteLine("Exception: " + ex.Message);

                // Group 1 captures the ARN up to the next space; any other invalid-parameter error
                // is rethrown to the caller.
                Match matches = Regex.Match(ex.Message, ".*Endpoint (arn:aws:sns[^ ]+) already exists with the same Token.*");
                if (matches.Success)
                {
                    // <Group> names the element type: on .NET a GroupCollection also enumerates as a dictionary.
                    MainApplication.AWSEndpoint = matches.Groups.ToArray<Group>()[1].Value;
                }
                else
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Built on the first read with the configured credentials in the US East 1 region, then
        /// shared by every SNS call.
        /// </summary>
        public static AmazonSimpleNotificationServiceClient SnsClient
        {
            get
            {
                if (_snsClient == null)
                {
                    _snsClient = new AmazonSimpleNotificationServiceClient(AWSConfiguration.AccessKeyId, AWSConfiguration.SecretKey, RegionEndpoint.USEast1);
                }
                return _snsClient;
            }
        }
    }

}
