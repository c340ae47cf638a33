namespace TrainingSystem.Domain.Services.User {
    using Common.Configuration;
    using Common.Error;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Claims;
    using TrainingSystem.Domain.Models;
    using TrainingSystem.Domain.Services.User.Repository.Interfaces;

    /// <summary>
    /// Provides confirmation that a set of claims the user properly represents a client ID and a user is provided.
    /// </summary>
    public static class AuthUserHelper {

        #region ClientId provisional checking

        /// <summary>
        /// Provides a test against a user principal to see if that user's claims represents a client credential, rather than a user.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static Boolean IsClientCredential(ClaimsPrincipal user) {
            // Checks the principal itself here, because reading user.Claims on a null principal
            // would throw before the claims overload could validate anything.
            Validation.Ck((Validation v) => {
                v.Null("The user must not be null.", user);
            });
            return IsClientCredential(user.Claims);
        }

        /// <summary>
        /// Provides a test against a set of claims to see if they represent a client credential, rather than a user.
        /// 
        /// An example use case would be using the <see cref="System.Threading.Thread.CurrentPrincipal"/>.<see cref="ClaimsPrincipal.Claims"/> of the current session.
        /// </summary>
        /// <param name="claims"></param>
        /// <returns></returns>
        public static Boolean IsClientCredential(IEnumerable<Claim> claims) {
            // Null or empty claims are never reported as a client credential, so callers cannot
            // treat a missing identity as a client.
            if (claims != null && claims.Any()) {
                // A claims set with neither a "sub" nor an "openid" type, compared
                // case-insensitively by upper-casing the type, is treated as a client credential.
                // Any other non-empty set counts as a user.
                if (!claims.Where(ck => ck.Type.ToUpper() == "SUB").Any() && 
                    !claims.Where(ck => ck.Type.ToUpper() == "OPENID").Any()) {
                    return true;
                }
                return false;

            } else {
                return false;
            }
        }
        #endregion //ClientId provisional checking

        #region UserId provisional checking

        /// <summary>
        /// Provides a test against a user principal to see if that user's claims can be combined to make a user identity and fetch a single unique user ID from it.
        /// 
        /// Usually throws exceptions if user principal is null, or does not contain valid claims.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static String GetUserId(ClaimsPrincipal user) {
            Validation.Ck((Validation v) => {
                v.Null("The user must not be null.", user);
            });
            return GetUserId(user.Claims);
        }

        /// <summary>
        /// Provides a test against a set of claims to confirm they can authenticate a user and fetch a single unique user ID from them.
        /// 
        /// An example use case would be using the <see cref="System.Threading.Thread.CurrentPrincipal"/>.<see cref="ClaimsPrincipal.Claims"/> of the current session.
        /// 
        /// Usually throws exceptions if user claims do not contain identifiable information or the claim string is null.
        /// </summary>
        /// <param name="claims"></param>
        /// <returns></returns>
        public static String GetUserId(IEnumerable<Claim> claims) {
            // Stays empty only if validation does not stop the call, because one of the two
            // branches below always matches otherwise.
            String userId = string.Empty;

            Validation.Ck((Validation v) => {
                v.NullThrow("Claims to set user ID cannot be null.", claims);
                // Count() enumerates the whole sequence; a lazily built claims source is walked
                // again by each later Where.
                v.True("Claims container cannot be null or empty.", claims.Count() > 0);
                v.True("Claims must contain a sub (subject) claim.", 
                    claims.Where(ck => ck.Type.ToUpper() == "SUB").Any() ||
                    claims.Where(ck => ck.Type.ToUpper() == "OPENID").Any());
            });
            // "sub" wins over "openid" when both are present, and with several matching claims
            // only the first in sequence order is used.
            if (claims.Where(ck => ck.Type.ToUpper() == "SUB").Any()) {
                userId = claims.Where(x => x.Type.ToUpper() == "SUB").First().Value;
            } else if (claims.Where(ck => ck.Type.ToUpper() == "OPENID").Any()) {
                userId = claims.Where(x => x.Type.ToUpper() == "OPENID").First().Value;
            }
            return userId;
        }

        /// <summary>
        /// Returns a single value for a user to use as an ID in this application's schema.
        /// 
        /// The value is the compound key built for the user by the registered <see cref="ISystemUserXref"/> service.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static String GetUserId(this AuthUser user) {
            // Resolved from the container on every call, so the ISystemUserXref service must be
            // registered before any of these extensions run, or GetRequiredService throws.
            return ConfigurationConstants.DI.GetRequiredService<ISystemUserXref>()
                .CreateCompoundKey(user);

        }

        #endregion //UserId provisional checking

        #region Site database provisional checking

        public static Boolean UserInLegacyTables(this AuthUser user) {
            // The site ID is parsed from this user's Id, taken as a compound key, by the
            // registered ISystemUserXref.
            return UserInLegacyTables(user.GetSiteId());
        }

        /// <summary>
        /// userId has to be a compound key that ISystemUserXref can parse, not a raw "sub" value.
        /// </summary>
        public static Boolean UserInLegacyTables(String userId) {
            return UserInLegacyTables(ConfigurationConstants.DI.GetRequiredService<ISystemUserXref>()
                                      .GetIdFromCompoundKey(UserServiceConstants.UserIdTypeEnum.SiteId, userId));
        }

        public static Int32 GetSiteId(this AuthUser user) {
            return ConfigurationConstants.DI.GetRequiredService<ISystemUserXref>()
                .GetIdFromCompoundKey(UserServiceConstants.UserIdTypeEnum.SiteId, user.Id);
        }

        public static Boolean UserInLegacyTables(Int32? siteId) {
            // Only site ID 4 is stored in the legacy tables. Null, as well as every other site,
            // returns false.
            if (siteId != null && siteId == UserServiceConstants.SITE_ID_TRAINING_ON_DEMAND) {
                return true;
            } else {
                return false;
            }
        }

        public static Boolean UserInNewTables(this AuthUser user) {
            return UserInNewTables(user.GetSiteId());
        }

        public static Boolean UserInNewTables(String userId) {
            return UserInNewTables(ConfigurationConstants.DI.GetRequiredService<ISystemUserXref>()
                                      .GetIdFromCompoundKey(UserServiceConstants.UserIdTypeEnum.SiteId, userId));
        }

        public static Boolean UserInNewTables(Int32? siteId = null) {
            // && binds tighter than ||, so this reads (siteId != null && siteId == 6) || siteId ==
            // 7; a null siteId compares unequal to 7 and yields false, so the default call with no
            // argument returns false.
            if (siteId != null && siteId == UserServiceConstants.SITE_ID_SMS || siteId == UserServiceConstants.SITE_ID_ENCOMPASS) {
                return true;
            } else {
                return false;
            }
        }
        #endregion //Site database provisional checking
    }
}
