/*
 * Supplies the notification category labels, such as warnings or connection errors, as named
 * static members that each build a new instance holding a display string in Value.
 */
namespace MilaTor.Resources
{
    public class NotificationType
    {
        /// <summary>
        /// The constructor is private, so categories come only from the static members. CustomType
        /// exists for labels outside the fixed set.
        /// </summary>
        private NotificationType(string value) { Value = value; }
        public string Value { get; set; }
        public static NotificationType Unauthorized
        {
            get { return new NotificationType("Unauthorized"); }
        }
        public static NotificationType Warning
        {
            get { return new NotificationType("Warning"); }
        }
        public static NotificationType ServerError
        {
            get { return new NotificationType("Server Error"); }
        }
        public static NotificationType ConnectionError
        {
            get { return new NotificationType("Connection Error"); }
        }
        public static NotificationType RequestSent
        {
            get { return new NotificationType("Request Sent"); }
        }
        public static NotificationType Error
        {
            get { return new NotificationType("Error"); }
        }
        public static NotificationType SubmissionError
        {
            get { return new NotificationType("Submission Error"); }
        }
        /// <summary>
        /// Wraps any caller-supplied label unchanged. A null or empty label is stored as given.
        /// </summary>
        public static NotificationType CustomType(string type)
        {
            return new NotificationType(type);
        }
    }
}
