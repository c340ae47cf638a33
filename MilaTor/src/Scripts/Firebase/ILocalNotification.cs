namespace MilaTor.Scripts.Firebase
{
    public interface ILocalNotification
    {
        /// <summary>
        /// Takes no arguments, so the message content is not passed by the caller.
        /// </summary>
        void SendLocalNotification();
    }
}
