namespace TrainingSystem.Domain.Models
{
    public partial class Group
    {
    }
}
