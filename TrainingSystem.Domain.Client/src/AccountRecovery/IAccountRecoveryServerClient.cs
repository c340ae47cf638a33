using TrainingSystem.Domain.Models;

namespace TrainingSystem.Domain.Client.AccountRecovery
{
    /// <summary>
    /// The security token server's account recovery service: forgotten usernames and passwords, for a
    /// user who has not signed in (the requests carry the client credentials token).
    /// </summary>
    public interface IAccountRecoveryServerClient
    {
        /// <returns>OK</returns>
        /// <exception cref="TrainingSystem.Domain.Client.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<AuthUserRedactedIdentity> FindRedactedUserAsync(string searchInfo);

        /// <returns>OK</returns>
        /// <exception cref="TrainingSystem.Domain.Client.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task GeneratePinAsync(string userId, NotificationMedium notificationMedium);

        /// <returns>OK</returns>
        /// <exception cref="TrainingSystem.Domain.Client.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task ForgotUsernameAsync(string email);

        /// <returns>OK</returns>
        /// <exception cref="TrainingSystem.Domain.Client.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task SetPasswordAsync(ChangePasswordRequest body);
    }
}
