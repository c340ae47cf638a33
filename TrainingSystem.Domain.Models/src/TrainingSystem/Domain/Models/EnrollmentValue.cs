namespace TrainingSystem.Domain.Models
{
    public partial class EnrollmentValue
    {
        [Newtonsoft.Json.JsonProperty("key")]
        public string Key { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }

        [Newtonsoft.Json.JsonProperty("fileDownloadContext")]
        public FileRetrievalContext FileDownloadContext { get; set; }
    }
}
