using MilaTor.Scripts.Firebase;

[assembly: Xamarin.Forms.Dependency(typeof(MilaTor.Droid.Services.AWSMessaging))]
namespace MilaTor.Droid.Services
{
    /// <summary>
    /// The push endpoint that MainApplication creates on SNS for this device's token.
    /// </summary>
    public class AWSMessaging : IAWSMessaging
    {
        public string GetAWSEndpoint()
        {
            return MainApplication.AWSEndpoint;
        }

        public bool HasAWSEndpoint()
        {
            return !string.IsNullOrEmpty(MainApplication.AWSEndpoint);
        }

        public void RegisterAWSEndpoint()
        {
            ((MainApplication)Android.App.Application.Context).RegisterAWSEndpoint();
        }
    }
}
