/*
 * Carries a single LegacyData string returned by a player configuration request.
 */
namespace MilaTor.Models
{
    public class PlayerConfigurationResponseSchema
    {
        public PlayerConfigurationResponseSchema() { }
        public string LegacyData { get; set; }
    }
}
