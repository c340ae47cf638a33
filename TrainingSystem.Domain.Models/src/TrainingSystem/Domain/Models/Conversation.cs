namespace TrainingSystem.Domain.Models
{
    public partial class Conversation
    {
        [Newtonsoft.Json.JsonProperty("dateSubmitted")]
        public System.DateTimeOffset DateSubmitted { get; set; }

        [Newtonsoft.Json.JsonProperty("exchange")]
        public System.Collections.Generic.ICollection<ConversationQuestionAnswer> Exchange { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty("subject")]
        public string Subject { get; set; }

        [Newtonsoft.Json.JsonProperty("subjectId")]
        public string SubjectId { get; set; }

        [Newtonsoft.Json.JsonProperty("trainingCoordinatorId")]
        public string TrainingCoordinatorId { get; set; }
    }
}
