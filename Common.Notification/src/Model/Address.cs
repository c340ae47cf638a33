using System;

namespace Common.Notification.Model
{
    /// <summary>
    /// An address for a notification.
    /// </summary>
    public class Address
    {
        /// <summary>
        /// Optional.  The Id of the recipient if they're known, such as a UserId.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The first name of the user, if known.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// The last name of the user if known.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// The address of the user, such as a mailto or sms uri.
        /// </summary>
        public Uri AddressUri { get; set; }
    }
}
