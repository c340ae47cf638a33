namespace TrainingSystem.Domain.Models
{
    public partial class Course
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("description")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonProperty("version")]
        public string Version { get; set; }

        [Newtonsoft.Json.JsonProperty("siteId")]
        public int SiteId { get; set; }

        [Newtonsoft.Json.JsonProperty("requiresWiFi")]
        public bool RequiresWiFi { get; set; }
    }
}
