/*
 * Success states for an activity; UNKNOWN is the zero default.
 */
namespace TorsaNor.ScormContentPlayer.api.model
{
    public enum ActivitySuccess
    {
        UNKNOWN = 0,
        PASSED,
        FAILED
    }
}
