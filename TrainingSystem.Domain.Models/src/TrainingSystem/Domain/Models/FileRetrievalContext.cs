namespace TrainingSystem.Domain.Models
{
    public partial class FileRetrievalContext
    {
        [Newtonsoft.Json.JsonProperty("locationUri")]
        public string LocationUri { get; set; }

        [Newtonsoft.Json.JsonProperty("mimeType")]
        public string MimeType { get; set; }
    }
}
