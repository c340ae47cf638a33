namespace TrainingSystem.Domain.Models
{
    public partial class GuideInfoReource
    {
        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }
    }
}
