namespace TrainingSystem.Domain.Models
{
    public partial class GuideInfoCollectionReource
    {
        [Newtonsoft.Json.JsonProperty("items")]
        public System.Collections.Generic.ICollection<GuideInfoReource> Items { get; set; }
    }
}
