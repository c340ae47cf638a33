/*
 * Admin kinds numbered 0 to 4 in declared order; Unspecified is 0.
 */
namespace TrainingSystem.Domain.Models
{
    public enum AdminTypeEnum
    {
        Unspecified,
        FullAdmin,
        ReportOnly,
        Global,
        Staff
    }
}
