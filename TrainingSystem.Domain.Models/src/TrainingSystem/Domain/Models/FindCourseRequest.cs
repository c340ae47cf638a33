namespace TrainingSystem.Domain.Models
{
    public partial class FindCourseRequest
    {
        [Newtonsoft.Json.JsonProperty("course")]
        public Course Course { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("searchType")]
        public FindTypeEnum SearchType { get; set; }
    }
}
