using System;
using Common.Configuration;
using Microsoft.Extensions.Logging;
namespace TrainingSystem.Domain.Services.User
{
    /// <summary>
    /// Contains constants used in the context of user operations.
    /// </summary>
    public class UserServiceConstants
    {
        /// <summary>
        /// A static reference to a logger.
        /// </summary>
        static ILogger theLog;

        /// <summary>
        /// Gets the logger for classes that use this constants file.
        /// </summary>
        public static ILogger LOG
        {
            // The logger is created on each read rather than once, so a log factory set after
            // startup is picked up on the next access.
            get
            {
                // When no factory is configured, the last logger created is returned. If no
                // factory has ever been set, the result is null, so callers must handle a null
                // logger.
                if (ConfigurationConstants.LOG_FACTORY != null)
                    theLog = ConfigurationConstants.LOG_FACTORY.CreateLogger("TrainingService.Domain.Services.User");
                // The cached field keeps the last logger usable even if the factory is later
                // cleared.
                return theLog;
            }
        }

        #region Client constants
        /// <summary>
        /// The name of the client.
        /// </summary>
        public const string TRAINING_WEB_API_NAME = "TrainingWebApi";
        /// <summary>
        /// The secret for the mobile client.
        /// </summary>
        public static string MOBILE_CLIENT_SECRET = "<MOBILE_CLIENT_SECRET>";
        /// <summary>
        /// The client secret for the STS client.
        /// </summary>
        public static string STS_CLIENT_SECRET = "<STS_CLIENT_SECRET>";
        /// <summary>
        /// The site ID for Training On Demand.
        /// </summary>
        public const int SITE_ID_TRAINING_ON_DEMAND = 4;

        /// <summary>
        /// The site ID for Safety Management System
        /// </summary>
        public const int SITE_ID_SMS = 6;

        /// <summary>
        /// The site ID for Encompass Online Universal Content Training
        /// </summary>
        public const int SITE_ID_ENCOMPASS = 7;

        /// <summary>
        /// Known clients.
        /// </summary>
        public enum ClientsEnum
        {
            /// <summary>
            /// The mobile client.
            /// </summary>
            Mobile,
            /// <summary>
            /// The security token server client.
            /// </summary>
            SecurityTokenServer,
            /// <summary>
            /// The mobile training app's client id.
            /// </summary>
            training
        }

        #endregion

        #region Access scope constants
        /// <summary>
        /// Custom scope names.
        /// </summary>
        public enum CustomScopesEnum
        {
            /// <summary>
            /// The training web API training scope. Corresponds to ApiScopeConstants.TrainingWebApi.Train.
            /// </summary>
            TrainingWebApi_Train,
            /// <summary>
            /// The training web API setup training scope. Corresponds to ApiScopeConstants.TrainingWebApi.SetupTraining.
            /// </summary>
            TrainingWebapi_SetupTraining,
            /// <summary>
            /// The scope the mobile training app asks for.
            /// </summary>
            training
        }

        #endregion

        #region Claims-related constants

        /// <summary>
        /// Custom resource type identifiers.
        /// </summary>
        public enum CustomResourcesEnum
        {
            /// <summary>
            /// The custom resource ID for the training web API context-specific system user token ID.
            /// </summary>
            SystemUserId
        }

        /// <summary>
        /// Enum that corresponds to the different types of user IDs.
        /// </summary>
        public enum UserIdTypeEnum
        {
            /// <summary>
            /// Student ID as a globally unique ID.
            /// </summary>
            GuidStudentId,
            /// <summary>
            /// Subscriber ID as a globally unique ID.
            /// </summary>
            GuidSubscriberId,
            /// <summary>
            /// Student ID sequence number.
            /// </summary>
            StudentId,
            /// <summary>
            /// Learner ID per LEGACY DB schema.
            /// </summary>
            LearnerId,
            /// <summary>
            /// Subscriber ID sequence number.
            /// </summary>
            SubscriberId,
            /// <summary>
            /// Site ID sequence number.
            /// </summary>
            SiteId,
            /// <summary>
            /// Administrator ID.
            /// </summary>
            AdminId
        }

        /// <summary>
        /// Enum that corresponds to the additional keys that can be stored in the additional data dictionary.
        /// </summary>
        public enum AdditionalKeysEnum
        {
            /// <summary>
            /// The subject ID, such as a student ID or subscriber ID depending on context.
            /// </summary>
            SubjectId,
            /// <summary>
            /// GUID representation of ID of the owner site of a GUID subject.
            /// </summary>
            GuidOwnerId,
            /// <summary>
            /// The owner ID of a subject such as a student or subscriber.
            /// This would be equal or a parent of the subject.
            /// </summary>
            OwnerId
        }
        #endregion

        #region Source control constants

        /// <summary>
        /// Repository datasources.
        /// </summary>
        public enum RepositoryDatasourceEnum
        {
            /// <summary>
            /// Not applicable.
            /// </summary>
            NotApplicable,
            /// <summary>
            /// Cognito repository.
            /// </summary>
            Cognito,
            /// <summary>
            /// LDAP repository.
            /// </summary>
            LDAP,
            /// <summary>
            /// Legacy DB repository.
            /// </summary>
            LegacyDB,
            /// <summary>
            /// New DB repository.
            /// </summary>
            NewDB,
            /// <summary>
            /// REST web service repository.
            /// </summary>
            Rest
        }

        #endregion

        #region Identity constants

        /// <summary>
        /// The maximum number of failed PIN attempts before the account is locked out.
        /// </summary>
        public const int MaxPinAttempts = 5;

        /// <summary>
        /// The length of the PIN.
        /// </summary>
        public const int PinLength = 6;

        /// <summary>
        /// The character set of the PIN.
        /// </summary>
        public const string PinCharacterSet = "0123456789";

        /// <summary>
        /// The minutes until a PIN expires.
        /// </summary>
        public const double PinExpirationMinutes = 60;

        /// <summary>
        /// The minutes until a user is unlocked after too many invalid PIN attempts.
        /// </summary>
        public const double PinFailureLockoutMinutes = 15;

        /// <summary>
        /// Gets the minimum password length.
        /// </summary>
        public const int MinPasswordLength = 6;

        /// <summary>
        /// Gets the maximum password length.
        /// </summary>
        public const int MaxPasswordLength = 15;

        /// <summary>
        /// The default no-reply e-mail address used for sending automatic notifications.
        /// </summary>
        public static string NO_REPLY_EMAIL_ADDRESS = "mailto:donotreply@noreply.example";

        /// <summary>
        /// The number of records to retrieve per query in paginated LDAP requests.
        /// </summary>
        public static int LDAP_PAGING_SIZE = 10;

        #endregion


    }
}
