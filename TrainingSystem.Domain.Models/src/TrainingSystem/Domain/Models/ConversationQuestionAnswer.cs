namespace TrainingSystem.Domain.Models
{
    public partial class ConversationQuestionAnswer
    {
        [Newtonsoft.Json.JsonProperty("question")]
        public string Question { get; set; }

        [Newtonsoft.Json.JsonProperty("response")]
        public string Response { get; set; }

        [Newtonsoft.Json.JsonProperty("subjectId")]
        public string SubjectId { get; set; }

        [Newtonsoft.Json.JsonProperty("trainingCoordinatorId")]
        public string TrainingCoordinatorId { get; set; }

        [Newtonsoft.Json.JsonProperty("dateSubmitted")]
        public System.DateTimeOffset DateSubmitted { get; set; }
    }
}
