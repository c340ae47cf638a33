namespace TrainingSystem.Domain.Models
{
    public partial class FindEnrollmentRequest
    {
        [Newtonsoft.Json.JsonProperty("enrollment")]
        public Enrollment Enrollment { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("searchType")]
        public FindTypeEnum SearchType { get; set; }

        [Newtonsoft.Json.JsonProperty("paging")]
        public PagingContext Paging { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("enrollmentState")]
        public EnrollmentStateEnum EnrollmentState { get; set; }
    }
}
