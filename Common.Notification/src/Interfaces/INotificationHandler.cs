using Common.Notification.Model;
using System.Threading.Tasks;

namespace Common.Notification.Interfaces
{
    /// <summary>
    /// Notification handler.  This interface allows us to provide a .net way of initilising and passing a notification, as well as defining a .net handler to handle the notification.
    /// </summary>
    public interface INotificationHandler
    {
        /// <summary>
        /// Send a notification.  This interface allows us to provide a .net way of initilising and passing a notification, as well as defining a .net handler to handle the notification.
        /// </summary>
        /// <typeparam name="TPayload">A reference type payload, which WILL be serialised for http requests, but WILL NOT be serialised for internal calls.</typeparam>
        /// <param name="notificationRequest">The notification which needs to be sent.</param>
        Task SendNotificationAsync<TPayload>(NotificationRequest<TPayload> notificationRequest) where TPayload : class, new();
    }
}
