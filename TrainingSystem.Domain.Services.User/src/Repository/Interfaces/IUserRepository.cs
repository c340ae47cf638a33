using TrainingSystem.Domain.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Configuration;
using Common.Notification;

namespace TrainingSystem.Domain.Services.User.Repository.Interfaces
{
    /// <summary>
    /// This is an interface that is used to get users from various user repositories.
    /// </summary>
    public interface IUserRepository
    {
        /// <summary>
        /// The repository datasource that this definition supports.
        /// </summary>
        UserServiceConstants.RepositoryDatasourceEnum RepositoryDatasource { get; }

        /// <summary>
        /// Allows the caller to determine if the user repository is one in which users can be
        /// changed. Examples include:
        /// 
        ///     1. LDAP - CanBeModified would return false, because we don't want to allow
        ///        changes to users in a central authentication system.
        ///     2. SSO Only - CanBeModified would return false, because we don't want to allow
        ///        changes to users sent from an external provider.
        /// </summary>
        bool CanBeModified { get; }

        /// <summary>
        /// Returns true if the database contains the user in question.
        /// </summary>
        Task<bool> HasUserAsync(string userId);

        /// <summary>
        /// Gets the user info for the user in the system associated to the id.
        /// </summary>
        AuthUser GetCurrentUser(string currentUserId);

        /// <summary>
        /// Gets the user with the provided Id. If the user is not found, then null is returned.
        /// </summary>
        Task<AuthUser> GetCurrentUserAsync(string userid);

        /// <summary>
        /// Gets the collection of group resources that are associated to the group id passed in.
        /// </summary>
        Task<IEnumerable<GroupResource>> GetGroupResourcesAsync(string groupid);

        /// <summary>
        /// Gets the group with the passed in id from the user database.
        /// </summary>
        Task<Group> GetGroupAsync(string groupId);

        /// <summary>
        /// Gets the user object from the user name passed in.
        /// </summary>
        Task<AuthUser> GetUserByUserNameAndPasswordAsync(string userName, string password);

        /// <summary>
        /// Updates the passed in user.
        /// If the user is to be updated, it needs to have a user id that
        /// exists in the data source.
        /// </summary>
        Task UpdateUserAsync(AuthUser userToUpdate);

        /// <summary>
        /// Gets the health check on the repository.
        /// </summary>
        Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync();

        /// <summary>
        /// Returns users that match the criteria from the user to find.
        /// 
        /// If the find type is set to 'BeginsWith', then first names, last names, and email addresses will be
        /// searched. The match criteria is as follows:
        /// 
        ///     First Name: [UserToFind first name passed]%
        ///     Last Name: [UserToFind last name passed]%
        ///     Email Address: [UserToFind email address passed]%
        ///     
        /// If the find type is set to 'Exact', then user names, first names, and last names exact matches.
        /// The match criteria is as follows:
        /// 
        ///     User Name: [UserToFind user name passed]
        ///     First Name: [UserToFind first name passed]
        ///     Last Name: [UserToFind last name passed]
        ///     
        /// If the find type is set to 'FullName', then the concatenation of 'firstName' lastName' will be
        /// used with the string passed to the firstname fields. If it is a single word then it is parsed as
        /// the first name only.
        /// </summary>
        Task<IEnumerable<AuthUser>> FindUsersAsync(AuthUser toFind, FindTypeEnum searchType = FindTypeEnum.BeginsWith, PagingContext pagingContext = null);

        /// <summary>
        /// Gets the parts of the user that will not normally make up the user object.
        /// This will include the following attributes: roles, manager.
        /// </summary>
        Task HydrateUserAttributesAsync(AuthUser toHydrate);

        /// <summary>
        /// Sends out an email with the username associated to the provided email address.
        /// </summary>
        Task RetrieveUsername(string email, NotificationClient notificationClient);

        /// <summary>
        /// Gets the redacted identity information of the user.
        /// </summary>
        Task<AuthUserRedactedIdentity> GetRedactedIdentityAsync(string searchInfo);

        /// <summary>
        /// Sends a temporary pin to the notification client for user verification.
        /// </summary>
        Task GeneratePinAsync(string userId, NotificationMedium notificationMode, NotificationClient notificationClient);

        /// <summary>
        /// Modifies portions of the user to be modified.
        /// Currently only password and username can be modified.
        /// </summary>
        Task ChangePasswordAsync(ChangePasswordRequest request);

        /// <summary>
        /// Modifies portions of the user to be modified.
        /// Currently only password can be modified.
        /// </summary>
        Task ChangePasswordAsync(string userId, ChangePasswordRequest request);

        /// <summary>
        /// Change's a user's username.
        /// </summary>
        Task ChangeUsernameAsync(string userId, string username);
    }
}
