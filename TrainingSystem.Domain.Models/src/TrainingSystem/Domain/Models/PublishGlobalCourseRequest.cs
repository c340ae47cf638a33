namespace TrainingSystem.Domain.Models
{
    public partial class PublishGlobalCourseRequest
    {
        [Newtonsoft.Json.JsonProperty("courseId")]
        public string CourseId { get; set; }

        [Newtonsoft.Json.JsonProperty("toPublish")]
        public System.Collections.Generic.IEnumerable<GlobalCourseDistribution> ToPublish { get; set; }
    }
}
