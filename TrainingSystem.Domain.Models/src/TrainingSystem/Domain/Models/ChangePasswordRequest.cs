namespace TrainingSystem.Domain.Models
{
    public partial class ChangePasswordRequest
    {
        [Newtonsoft.Json.JsonProperty("userId")]
        public string UserId { get; set; }

        [Newtonsoft.Json.JsonProperty("newPassword")]
        public string NewPassword { get; set; }

        [Newtonsoft.Json.JsonProperty("confirmPassword")]
        public string ConfirmPassword { get; set; }

        [Newtonsoft.Json.JsonProperty("pin")]
        public string Pin { get; set; }
    }
}
