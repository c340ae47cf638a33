/*
 * A request naming one registration. ForOffline and IncludeRegistration are get-only and set to
 * true by the constructor, so every instance sends both as true.
 */
namespace MilaTor.Models
{
    public class PlayerConfigurationSchema
    {
        public PlayerConfigurationSchema()
        {
            ForOffline = true;
            IncludeRegistration = true;
        }
        public string RegistrationId { get; set; }
        public bool ForOffline { get; }
        public bool IncludeRegistration { get; }
    }
}
