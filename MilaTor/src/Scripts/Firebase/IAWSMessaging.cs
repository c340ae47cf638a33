namespace MilaTor.Scripts.Firebase
{
    /// <summary>
    /// Contract for reading, checking and registering the push endpoint.
    /// </summary>
    public interface IAWSMessaging
    {

        string GetAWSEndpoint();
        bool HasAWSEndpoint();
        void RegisterAWSEndpoint();
    }
}
