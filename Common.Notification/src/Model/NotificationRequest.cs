using Common.Error.Exceptions;
using System;
using static Common.Notification.NotificationConstants;

namespace Common.Notification.Model
{
    /// <summary>
    /// A request to send a notification.
    /// </summary>
    /// <typeparam name="TPayload">A reference type payload, which WILL be serialised for http requests, but WILL NOT be serialised for internal calls.</typeparam>
    public class NotificationRequest<TPayload> where TPayload : class, new()
    {
        /// <summary>
        /// The medium via which the message is sent.  Defaults to NotSet.  NotSet will throw an error when the method is called.
        /// </summary>
        public NotificationMediumEnum NotificationMedium { get; set; }

        /// <summary>
        /// The sender of the message.  Only filled by the system.
        /// </summary>
        public Address Sender { get; set; }

        /// <summary>
        /// The receiver of the message.  If the medium is SMS, Id or Mobile Number is required.  If the medium is email, Id or Email Address.
        /// </summary>
        public Address Receiver { get; set; }

        /// <summary>
        /// The message payload.
        /// </summary>
        public TPayload Payload { get; set; }

        /// <summary>
        /// The context of the email.
        /// </summary>
        public MessageContextTypeEnum MessageContext { get; set; }

        /// <summary>
        /// The subject line of the message.
        /// </summary>
        public string Subject { get; set; }

        internal void ValidateRequest()
        {
            // Only Email and SMS are accepted; NotSet or any unnamed enum value throws, so the
            // medium must be set explicitly.
            if (NotificationMedium == NotificationMediumEnum.Email)
                ValidateEmailRequest();
            else if (NotificationMedium == NotificationMediumEnum.SMS)
                ValidateSmsRequest();
            else
                throw new ValidationException("Unknown messaging medium, or the medium wasn't set and needs to be: " + NotificationMedium.ToString() + ".");
        }

        private void ValidateEmailRequest()
        {
            Error.Validation.Ck(v =>
            {
                // Email requests may omit the receiver or its address entirely; only a present
                // address is checked, and its scheme must begin with mailto, compared without
                // regard to case.
                v.True("Receiver was not an email.", Receiver == null || (Receiver != null && (Receiver.AddressUri == null || Receiver.AddressUri.Scheme.Trim().ToUpper().StartsWith("MAILTO"))));

            });
        }

        private void ValidateSmsRequest()
        {
            Error.Validation.Ck(v =>
            {
                // SMS is stricter than email: a receiver is required, and it must carry either an
                // Id or an address.
                v.NullThrow("Receiver must be set.", Receiver);
                v.True("Either the Id or the Address must be set on the Receiver.", !string.IsNullOrEmpty(Receiver.Id) || Receiver.AddressUri != null);
                // The scheme check is case-insensitive and prefix-based, so any scheme starting
                // with sms passes.
                v.True("Receiver was not an email.", Receiver.AddressUri == null || Receiver.AddressUri.Scheme.Trim().ToUpper().StartsWith("SMS"));
            });

        }
    }
}
