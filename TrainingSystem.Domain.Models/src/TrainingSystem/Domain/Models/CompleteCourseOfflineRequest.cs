namespace TrainingSystem.Domain.Models
{
    public partial class CompleteCourseOfflineRequest
    {
        [Newtonsoft.Json.JsonProperty("enrollment")]
        public Enrollment Enrollment { get; set; }

        [Newtonsoft.Json.JsonProperty("scormData")]
        public TorsaNor.ScormContentPlayer.api.model.ActivityResultSchema ScormData { get; set; }
    }
}
