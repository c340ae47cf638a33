using Common.Notification.Interfaces;
using Common.Notification.Model;
using System.Threading.Tasks;

namespace Common.Notification.Implementations
{
    /// <summary>
    /// A mock notification handler.
    /// </summary>
    public class MockNotificationHandler : INotificationHandler
    {
        /// <summary>
        /// A mock method.
        /// </summary>
        /// <typeparam name="TPayLoad">The payload type.</typeparam>
        /// <param name="notificationRequest">The request.</param>
        public Task SendNotificationAsync<TPayLoad>(NotificationRequest<TPayLoad> notificationRequest) where TPayLoad : class, new()
        {
            // Completes immediately without sending anything, so NotificationClient tests exercise
            // validation and flow without a real transport or any errors to wrap.
            return Task.CompletedTask;
        }
    }
}
