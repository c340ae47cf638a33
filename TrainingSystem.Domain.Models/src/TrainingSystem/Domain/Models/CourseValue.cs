namespace TrainingSystem.Domain.Models
{
    public partial class CourseValue
    {
        [Newtonsoft.Json.JsonProperty("key")]
        public string Key { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }

        [Newtonsoft.Json.JsonProperty("courseId")]
        public string CourseId { get; set; }
    }
}
