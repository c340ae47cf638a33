using System.Collections.Generic;
using System.Threading.Tasks;

namespace TrainingSystem.Domain.Services.Training.Repository.Interfaces
{

  /// <summary>
  /// Provides a way to return course descriptions - in any form.
  /// </summary>
  public interface ICourseDescriptionRepository
  {
    /// <summary>
    /// Attempts to get the description of the course.
    /// </summary>
    /// <param name="courseId">The course id.</param>
    /// <returns>The description of the course.</returns>
    Task<string> GetCourseDescription(string courseId);

    /// <summary>
    /// Attempts to get all the descriptions on all course Ids passed in.
    /// </summary>
    /// <param name="ids">The ids to check for.</param>
    /// <returns>The dictionary of course ids to descriptions</returns>
    Task<IDictionary<string, string>> GetCourseDescriptions(IEnumerable<string> ids);
  }
}
