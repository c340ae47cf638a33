namespace TrainingSystem.Domain.Models
{
    public partial class AuthUserRedactedIdentity
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("redactedEmail")]
        public string RedactedEmail { get; set; }

        [Newtonsoft.Json.JsonProperty("redactedMobilePhone")]
        public string RedactedMobilePhone { get; set; }
    }
}
