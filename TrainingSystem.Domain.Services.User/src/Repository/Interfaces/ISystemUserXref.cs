using TrainingSystem.Domain.Models;
using System;
using System.Collections.Generic;

namespace TrainingSystem.Domain.Services.User.Repository.Interfaces
{
    /// <summary>
    /// The system user xREF is an interface that is used to associate system users to
    /// user repositories.
    /// 
    /// Key parts:
    /// 
    ///     &lt;User Repository Data Source&gt;|&lt;Id&gt;,...|&lt;Group Repository Data Source&gt;|&lt;Id&gt;,...
    ///     
    /// For example::
    ///
    ///     DATABASE|32
    ///     DATABASE|32|DATABASE|33
    ///     EXTERNAL_AUTH|1234
    ///     DATABASE|32|AD|50C73B84-AC5C-4303-93A5-CB8FBBE4E7FE
    ///     DATABASE|23|DATABASE|32|AD|50C73B84-ac5c-4303-93a5-cb8fbbe4e7fe
    ///     
    /// </summary>
    public interface ISystemUserXref
    {
        /// <summary>
        /// Creates a compound key using an authuser. This authuser can come from anywhere as long as it has
        /// information about which repository provided it.
        /// </summary>
        string CreateCompoundKey(AuthUser authUser, params KeyValuePair<UserServiceConstants.AdditionalKeysEnum, string>[] keyPartsToAppend);

        /// <summary>
        /// Creates a compound key.
        /// </summary>
        string CreateCompoundKey(Dictionary<UserServiceConstants.UserIdTypeEnum, string> userIdParts, params KeyValuePair<UserServiceConstants.AdditionalKeysEnum, string>[] keyPartsToAppend);

        /// <summary>
        /// Creates a compound key.
        /// </summary>
        string CreateCompoundKey(params KeyValuePair<UserServiceConstants.UserIdTypeEnum, string>[] userIdParts);

        /// <summary>
        /// Gets the compound key parts.
        /// </summary>
        Dictionary<UserServiceConstants.AdditionalKeysEnum, string> GetAdditionalKeys(string compoundKeyToParse);

        /// <summary>
        /// Gets the system id components for the user based on the user state.
        /// </summary>
        Dictionary<UserServiceConstants.UserIdTypeEnum, string> GetSystemId(AuthUser authUser);

        /// <summary>
        /// Gets the system id components for the compound key passed in.
        /// First we need to check the version of the string as identified by the version.
        /// Next, we need to parse out the version of the compound key.
        /// </summary>
        Dictionary<UserServiceConstants.UserIdTypeEnum, string> GetSystemId(string compoundKey);

        /// <summary>
        /// Gets a portion of the compound key as a guid.
        /// </summary>
        Guid? GetIdAsGuidFromCompoundKeyNullOnFailure(UserServiceConstants.UserIdTypeEnum toGet, AuthUser user);

        /// <summary>
        /// Gets a portion of the compound key as a guid.
        /// </summary>
        Guid GetIdAsGuidFromCompoundKey(UserServiceConstants.UserIdTypeEnum toGet, AuthUser user);

        /// <summary>
        /// Gets a portion of the compound key as an int.
        /// </summary>
        int? GetIdFromCompoundKeyNullOnFailure(UserServiceConstants.UserIdTypeEnum toGet, AuthUser user);

        /// <summary>
        /// Gets a portion of the compound key as an int.
        /// </summary>
        int GetIdFromCompoundKey(UserServiceConstants.UserIdTypeEnum toGet, AuthUser user);

        /// <summary>
        /// Gets a portion of the compound key as an int. Returns zero if the value could not be parsed.
        /// </summary>
        int GetIdFromCompoundKeyZeroOnFailure(UserServiceConstants.UserIdTypeEnum toGet, AuthUser user);

        /// <summary>
        /// Gets a portion of the compound key as an int. Returns zero if the value could not be parsed.
        /// </summary>
        int GetIdFromCompoundKeyZeroOnFailure(UserServiceConstants.UserIdTypeEnum toGet, string compoundKey);

        /// <summary>
        /// Gets an additional key from the compound key as a guid.
        /// </summary>
        Guid? GetAdditionalKeyAsGuidFromCompoundKeyNullOnFailure(UserServiceConstants.AdditionalKeysEnum toGet, AuthUser user);

        /// <summary>
        /// Gets an additional key from the compound key as a guid.
        /// </summary>
        Guid GetAdditionalKeyAsGuidFromCompoundKey(UserServiceConstants.AdditionalKeysEnum toGet, AuthUser user);

        /// <summary>
        /// Gets an additional key from the compound key as an int.
        /// </summary>
        int? GetAdditionalKeyFromCompoundKeyNullOnFailure(UserServiceConstants.AdditionalKeysEnum toGet, AuthUser user);

        /// <summary>
        /// Gets an additional key from the compound key as an int.
        /// </summary>
        int GetAdditionalKeyFromCompoundKey(UserServiceConstants.AdditionalKeysEnum toGet, AuthUser user);

        /// <summary>
        /// Gets an additional key from the compound key as an int. Returns zero if the value could not be parsed.
        /// </summary>
        int GetAdditionalKeyFromCompoundKeyZeroOnFailure(UserServiceConstants.AdditionalKeysEnum toGet, AuthUser user);

        /// <summary>
        /// Gets an additional key from the compound key as an int. Returns zero if the value could not be parsed.
        /// </summary>
        int GetAdditionalKeyFromCompoundKeyZeroOnFailure(UserServiceConstants.AdditionalKeysEnum toGet, string compoundKey);

        /// <summary>
        /// Gets a portion of the compound key as a guid.
        /// </summary>
        Guid? GetIdAsGuidFromCompoundKeyNullOnFailure(UserServiceConstants.UserIdTypeEnum toGet, string compoundKey);

        /// <summary>
        /// Gets a portion of the compound key as a guid.
        /// </summary>
        Guid GetIdAsGuidFromCompoundKey(UserServiceConstants.UserIdTypeEnum toGet, string compoundKey);

        /// <summary>
        /// Gets a portion of the compound key as an int.
        /// </summary>
        int? GetIdFromCompoundKeyNullOnFailure(UserServiceConstants.UserIdTypeEnum toGet, string compoundKey);

        /// <summary>
        /// Gets a portion of the compound key as an int.
        /// </summary>
        int GetIdFromCompoundKey(UserServiceConstants.UserIdTypeEnum toGet, string compoundKey);

        /// <summary>
        /// Gets an additional key from the compound key as a guid.
        /// </summary>
        Guid? GetAdditionalKeyAsGuidFromCompoundKeyNullOnFailure(UserServiceConstants.AdditionalKeysEnum toGet, string compoundKey);

        /// <summary>
        /// Gets an additional key from the compound key as a guid.
        /// </summary>
        Guid GetAdditionalKeyAsGuidFromCompoundKey(UserServiceConstants.AdditionalKeysEnum toGet, string compoundKey);

        /// <summary>
        /// Gets an additional key from the compound key as an int.
        /// </summary>
        int? GetAdditionalKeyFromCompoundKeyNullOnFailure(UserServiceConstants.AdditionalKeysEnum toGet, string compoundKey);

        /// <summary>
        /// Gets an additional key from the compound key as an int.
        /// </summary>
        int GetAdditionalKeyFromCompoundKey(UserServiceConstants.AdditionalKeysEnum toGet, string compoundKey);

        /// <summary>
        /// Gets a portion of the compound key as a long.
        /// </summary>
        long? GetIdAsLongFromCompoundKeyNullOnFailure(UserServiceConstants.UserIdTypeEnum toGet, string compoundKey);
    }
}
