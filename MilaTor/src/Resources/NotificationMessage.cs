/*
 * Supplies the user-facing message texts as named static members. Fixed texts are exposed as
 * properties, and parameterised ones as methods that build the sentence from their arguments.
 * Callers read the text through Value.
 */
namespace MilaTor.Resources
{
    public class NotificationMessage
    {
        /// <summary>
        /// The constructor is private, so instances come only from the static members below. That
        /// keeps every message text defined in this class, apart from CustomError.
        /// </summary>
        private NotificationMessage(string value) { Value = value; }
        /// <summary>
        /// Value has a public setter, but each static access returns a new instance, so changing
        /// one caller's copy affects no other.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Every read of a static property constructs a new object. Two reads of the same message
        /// are therefore different references, so comparisons must use Value.
        /// </summary>
        public static NotificationMessage ImproperCredentials
        {
            get { return new NotificationMessage("Username or Password are incorrect, please check your credentials and try again."); }
        }
        public static NotificationMessage RequestError
        {
            get { return new NotificationMessage("There was an error processing your request. If the problem persists please contact your administrator."); }
        }
        public static NotificationMessage ServerConnection
        {
            get { return new NotificationMessage("Connection to the server could not be established, if the problem persists please contact the administrator."); }
        }
        public static NotificationMessage InternetConnection
        {
            get { return new NotificationMessage("You are not currently connected to the internet, please check your connection and try again."); }
        }
        public static NotificationMessage RequestSentEmail
        {
            get { return new NotificationMessage("Check your email for your login information"); }
        }
        public static NotificationMessage CoursesReturnError
        {
            get { return new NotificationMessage("There are no courses assigned to this account. If you believe this is an error please contact your trainer / administrator."); }
        }
        public static NotificationMessage CourseValueReturnError
        {
            get { return new NotificationMessage("There was an issue getting course values from the server. Please refresh and try again, if the error persists plese contact your administrator."); }
        }
        public static NotificationMessage ForgotPasswordValidationError
        {
            get { return new NotificationMessage("Please verify your entry or contact your training coordinator. Username entry is case sensitive."); }
        }
        public static NotificationMessage PasswordMatchError
        {
            get { return new NotificationMessage("The new password and confirmation password do not match."); }
        }
        public static NotificationMessage NoEnrollments
        {
            get { return new NotificationMessage("No enrollments were found for this user. If you feel this is an error please contact your administrator."); }
        }
        /// <summary>
        /// Produces the same text as MissingLocalCoursesError. Callers can use either name and show
        /// identical wording.
        /// </summary>
        public static NotificationMessage MissingDownloadedCoursesError
        {
            get { return new NotificationMessage("There are no courses saved to the device at this time, please re-connect to the internet to take courses."); }
        }
        public static NotificationMessage MessageDeletionConfirmation
        {
            get { return new NotificationMessage("Deleting these message(s) is permanent, are you sure?"); }
        }
        public static NotificationMessage MissingLocalCoursesError
        {
            get { return new NotificationMessage("There are no courses saved to the device at this time, please re-connect to the internet to take courses."); }
        }
        /// <summary>
        /// The names are joined with one space and a trailing period. For example, ("A", "B") gives
        /// "Your message has been sent to A B.". A null name concatenates as an empty string,
        /// leaving a double or leading space.
        /// </summary>
        public static NotificationMessage MessageSentNotification(string firstName, string lastName)
        {
            return new NotificationMessage("Your message has been sent to " + firstName + " " + lastName + ".");
        }
        public static NotificationMessage MsgDownloadInProgress
        {
            get { return new NotificationMessage("Your course is being downloaded. You will receive a notification when it is completed."); }
        }
        /// <summary>
        /// The wording depends on whether a second field is given. ("username", "email") gives "The
        /// username or email is required.", and ("password") gives "A password is required.". Only
        /// null selects the single-field form, so an empty second field yields "The username or  is
        /// required.".
        /// </summary>
        public static NotificationMessage ValidationError(string firstField, string secondField = null)
        {
            string msg = string.Empty;

            if (secondField != null)
                msg = "The " + firstField + " or " + secondField + " is required."; 
            else
                msg = "A " + firstField + " is required.";
            return new NotificationMessage(msg);
        }
        /// <summary>
        /// Passes the given text through unchanged, for messages not covered by the named members.
        /// </summary>
        public static NotificationMessage CustomError(string msg)
        {
            return new NotificationMessage(msg);
        }
    }
}
