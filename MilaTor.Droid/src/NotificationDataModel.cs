namespace MilaTor.Droid
{
    /// <summary>
    /// The JSON a push message carries under its "default" key. NotificationType is
    /// "CourseAnnouncement" or "CourseReminder"; ExpirationDate is a date, possibly followed by a
    /// space and a time.
    /// </summary>
    public class NotificationDataModel
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string NotificationType { get; set; }

        public string CoordinatorEmail { get; set; }

        public string CourseTitle { get; set; }

        public string ExpirationDate { get; set; }
    }
}
