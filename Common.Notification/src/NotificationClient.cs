using Common.Error;
using Common.Error.Exceptions;
using Common.Notification.Interfaces;
using Common.Notification.Model;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Threading.Tasks;

using static Common.Configuration.ConfigurationConstants;

namespace Common.Notification
{
    /// <summary>
    /// A client to send notifications.
    /// </summary>
    public class NotificationClient
    {
        #region Private variables.
        private INotificationHandler _handler;
        #endregion

        #region Constructors.

        /// <summary>
        /// A client to send notifications.
        /// </summary>
        /// <param name="notificationHandler">An injected notification handler which will send the notification as required.</param>
        public NotificationClient(INotificationHandler notificationHandler = null)
        {
            // An explicitly passed handler takes precedence, and the container is consulted only
            // when none is given, so tests can inject a mock without configuring dependency
            // injection.
            _handler = notificationHandler ?? DI.GetService<INotificationHandler>();
            ValidateArgs();
        }

        /// <summary>
        /// Runs from the constructor, so a client can never exist without a handler; failing here
        /// surfaces missing registration at construction rather than at first send.
        /// </summary>
        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.NullFatal("The notification handler has not been setup for dependency injection.", _handler);
            });
        }
        #endregion

        #region Public Methods.

        /// <summary>
        /// Send a notification.
        /// </summary>
        /// <typeparam name="TPayload">A reference type payload, which WILL be serialised for http requests, but WILL NOT be serialised for internal calls.</typeparam>
        /// <param name="notificationRequest">The notification to be sent.</param>
        public async Task NotifyAsync<TPayload>(NotificationRequest<TPayload> notificationRequest) where TPayload : class, new()
        {
            // Validate.
            Validation.Ck(v =>
            {
                // The null check must precede the call to ValidateRequest, which would otherwise
                // dereference a null request.
                v.NullThrow("Notification request cannot be null.", notificationRequest);
                notificationRequest.ValidateRequest();
            });

            // Attempt to send via the provided handler.
            try
            {
                // Validation failures above are thrown before this block, so they reach the caller
                // unwrapped; only handler failures are wrapped.
                await _handler.SendNotificationAsync<TPayload>(notificationRequest);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// Every handler exception is rethrown as an OperationException with the original kept as
        /// the inner exception, so callers see one failure type for sends.
        /// </summary>
        private void HandleError(Exception e)
        {
            throw new OperationException("The send of the notification failed.", e);
        }
        #endregion
    }
}
