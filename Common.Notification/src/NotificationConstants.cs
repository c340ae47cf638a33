using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using static Common.Configuration.ConfigurationConstants;

namespace Common.Notification
{
    /// <summary>
    /// Constants for the notification client.
    /// </summary>
    public class NotificationConstants
    {
        /// <summary>
        /// The medium via which the message is sent.
        /// </summary>
        public enum NotificationMediumEnum
        {
            /// <summary>
            /// This is the default value.  Changing this value to any of the values below will change the medium, and any other values which do not belong with that medium are not required.  If left as not set, validation of the request will throw an error.
            /// </summary>
            NotSet,

            /// <summary>
            /// A message sent via email.
            /// </summary>
            Email,

            /// <summary>
            /// A message sent via sms.
            /// </summary>
            SMS
        }

        /// <summary>
        /// Describes why a message is sent; unlike the medium it has no NotSet member, so an
        /// unassigned context defaults to PasswordReset.
        /// </summary>
        public enum MessageContextTypeEnum
        {
            PasswordReset,
            ForgotUserName,
            MessageTrainers,
            PasswordResetPin
        }

        #region Private variables.
        private static ILogger theLog;
        #endregion

        #region Properties.
        /// <summary>
        /// Use this logger to log the notification implementation.  This logger is created from the configured LOG_FACTORY when one is set.
        /// </summary>
        public static ILogger LOG
        {
            get
            {
                // A new logger is created on every read while a factory is configured; the cached
                // field is only returned as is when no factory is set, and stays null if one was
                // never set.
                if (LOG_FACTORY != null)
                    theLog = LOG_FACTORY.CreateLogger("Common.Notification");

                return theLog;
            }
        }
        #endregion
    }
}
