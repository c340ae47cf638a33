/*
 * Completion states of an earlier attempt; Unknown is the zero default.
 */
namespace TorsaNor.ScormContentPlayer.api.model
{
    public enum PreviousAttemptCompletion
    {
        Unknown = 0,
        Completed,
        Incomplete,
    }
}
