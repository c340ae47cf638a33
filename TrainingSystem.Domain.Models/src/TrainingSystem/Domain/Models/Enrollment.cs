namespace TrainingSystem.Domain.Models
{
    public partial class Enrollment
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("studentId")]
        public string StudentId { get; set; }

        [Newtonsoft.Json.JsonProperty("courseId")]
        public string CourseId { get; set; }

        [Newtonsoft.Json.JsonProperty("score")]
        public string Score { get; set; }

        [Newtonsoft.Json.JsonProperty("totalCourseTime")]
        public string TotalCourseTime { get; set; }

        [Newtonsoft.Json.JsonProperty("version")]
        public string Version { get; set; }

        [Newtonsoft.Json.JsonProperty("siteId")]
        public int SiteId { get; set; }

        [Newtonsoft.Json.JsonProperty("thresholdScore")]
        public int? ThresholdScore { get; set; }

        [Newtonsoft.Json.JsonProperty("enrollmentValues")]
        public System.Collections.Generic.ICollection<EnrollmentValue> EnrollmentValues { get; set; }
    }
}
