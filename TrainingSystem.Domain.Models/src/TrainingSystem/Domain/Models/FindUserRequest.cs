namespace TrainingSystem.Domain.Models
{
    public partial class FindUserRequest
    {
        [Newtonsoft.Json.JsonProperty("authUser")]
        public AuthUser AuthUser { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("searchType")]
        public FindTypeEnum SearchType { get; set; }

        [Newtonsoft.Json.JsonProperty("paging")]
        public PagingContext Paging { get; set; }
    }
}
