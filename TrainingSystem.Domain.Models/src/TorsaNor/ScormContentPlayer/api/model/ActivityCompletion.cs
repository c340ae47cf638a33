/*
 * Completion states for an activity; UNKNOWN is the zero default.
 */
namespace TorsaNor.ScormContentPlayer.api.model
{
    public enum ActivityCompletion
    {
        UNKNOWN =0,
        COMPLETED,
        INCOMPLETE
    }
}
