namespace TrainingSystem.Domain.Models
{
    public partial class PagingContext
    {
    }
}
