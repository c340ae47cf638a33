namespace Common.Notification.Model
{
    /// <summary>
    /// A standard string message payload for a notification~
    /// </summary>
    public class StringMessagePayload
    {
        /// <summary>
        /// The actual message      
        /// </summary>
        public string StringMessage { get; set; }
    }
}
