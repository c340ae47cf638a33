/*
 * A results payload for one registration and instance carrying LegacyData. IsExitPlayer is fixed
 * at true and Sequence at zero because neither has a setter. Instance starts at zero but can be
 * changed.
 */
namespace MilaTor.Models
{
    public class PlayerResultsSchema
    {
        public PlayerResultsSchema()
        {
            IsExitPlayer = true;
            Instance = 0;
            Sequence = 0;
        }
        public bool IsExitPlayer { get; }
        public string RegistrationId { get; set; }
        public int Instance { get; set; }
        public int Sequence { get; }
        public string LegacyData { get; set; }
    }
}
