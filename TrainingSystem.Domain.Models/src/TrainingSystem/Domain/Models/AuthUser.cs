namespace TrainingSystem.Domain.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class AuthUser
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("userName")]
        public string UserName { get; set; }

        [Newtonsoft.Json.JsonProperty("firstName")]
        public string FirstName { get; set; }

        [Newtonsoft.Json.JsonProperty("lastName")]
        public string LastName { get; set; }

        [Newtonsoft.Json.JsonProperty("groupId")]
        public string GroupId { get; set; }

        [Newtonsoft.Json.JsonProperty("password")]
        public string Password { get; set; }

        [Newtonsoft.Json.JsonProperty("canBeModified")]
        public bool CanBeModified { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("authSystem")]
        public AuthSystemEnum AuthSystem { get; set; }

        [Newtonsoft.Json.JsonProperty("claims")]
        public ICollection<AuthClaim> Claims { get; set; }

        /// <summary>
        /// User attributes keyed by the <see cref="UserAttributeEnum"/> member name, such as "Email".
        /// </summary>
        [Newtonsoft.Json.JsonProperty("attributes")]
        public IDictionary<string, string> Attributes { get; set; }

        /// <summary>
        /// True when the user type claim names <see cref="UserTypeEnum.AdminTrainingUser"/>.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsAdminTrainer => string.Equals(ClaimValue(CustomClaimTypeEnum.UserTypeClaim), UserTypeEnum.AdminTrainingUser.ToString(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// An attribute whose value is null or empty counts as absent.
        /// </summary>
        public bool HasAttribute(UserAttributeEnum attribute)
            => Attributes != null && Attributes.TryGetValue(attribute.ToString(), out var value) && !string.IsNullOrEmpty(value);

        public string AttributeValue(UserAttributeEnum attribute)
            => HasAttribute(attribute) ? Attributes[attribute.ToString()] : null;

        public void AddOrReplaceAttributeValue(UserAttributeEnum attribute, string value)
        {
            Attributes = Attributes ?? new Dictionary<string, string>();
            Attributes[attribute.ToString()] = value;
        }

        /// <summary>
        /// The value of the first claim whose name is the claim type's name (case-insensitive), or null.
        /// </summary>
        public string ClaimValue(CustomClaimTypeEnum claimType)
            => Claims?.FirstOrDefault(claim => string.Equals(claim.Name, claimType.ToString(), StringComparison.OrdinalIgnoreCase))?.Value;

        /// <summary>
        /// The site id from the <see cref="CustomClaimTypeEnum.SiteId"/> claim: 0 when the claim is absent,
        /// a FormatException when it is not a number.
        /// </summary>
        public int GetClaimSiteId()
            => Convert.ToInt32(ClaimValue(CustomClaimTypeEnum.SiteId));
    }
}
