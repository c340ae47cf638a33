namespace TrainingSystem.Domain.Models
{
    public partial class Version
    {
        [Newtonsoft.Json.JsonProperty("status")]
        public System.Collections.Generic.ICollection<string> Status { get; set; }
    }
}
