/*
 * Routes every training-repository call to one of several wrapped repositories, chosen at call
 * time by a selector that must be supplied through SetRepositorySelector after construction. Each
 * delegating member reads the private Repository property, which walks the wrapped repositories in
 * order and asks the selector about each, taking the first it accepts. Because the choice is made
 * on every call, not once, a replaced selector or a change in the selector's answers redirects
 * later calls. The health check is the one operation that consults the wrapped repositories
 * directly rather than a single chosen one.
 */
using System;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Common.Configuration;
using Common.Service;
using Common.Error;
using Common.Error.Exceptions;
using Common.Cache;
using static Common.Error.ExceptionHelper;
using TrainingSystem.Domain.Models;
using static TrainingSystem.Domain.Services.Training.TrainingServiceConstants;
using TrainingSystem.Domain.Services.Training.Repository.Interfaces;
using ServiceUserConstants = TrainingSystem.Domain.Services.User.UserServiceConstants;

namespace TrainingSystem.Domain.Services.Training.Repository.Implementations
{
    /// <summary>
    /// Implementation of the training repository that calls out to more than 1 training repository.
    /// </summary>
    public class MultiTrainingRepository : ITrainingRepository, IMultiTrainingRepositoryWithSelector
    {
        /// <summary>
        /// Enumerated afresh on every access to Repository and in HealthCheckAsync, so the order
        /// here sets priority and a lazily built sequence is re-run each time.
        /// </summary>
        private IEnumerable<ITrainingRepository> _repositories; /// The training repositories to use.
        /// <summary>
        /// Null until SetRepositorySelector is called; read through RepoSelector on each routed
        /// call.
        /// </summary>
        private ITrainingRepositorySelector _repositorySelector; // Used to select a training repsoitory based on a user argument.

        /// <param name="trainingRepositories">The repositories to use. Must be at least 1 and not null.</param>
        public MultiTrainingRepository(params ITrainingRepository[] trainingRepositories)
        {
            // The array reference is kept, not copied, so later changes to a caller-supplied array
            // change which repositories are considered.
            _repositories = trainingRepositories;
            ValidateArgs();
        }

        /// <param name="trainingRepositories">The training repositories to use. Must be at least 1 and not null.</param>
        public MultiTrainingRepository(IEnumerable<ITrainingRepository> trainingRepositories)
        {
            // Stored as given with no snapshot taken, so whatever the sequence yields at call time
            // is what gets searched.
            _repositories = trainingRepositories;
            ValidateArgs();
        }

        /// <summary>
        /// Provides the repository with the repositories we have.
        /// </summary>
        private ITrainingRepository Repository
        {
            get
            {
                ITrainingRepository usingRepo = null;
                foreach (ITrainingRepository checkRepo in _repositories)
                {
                    // The selector is asked without a user, as its optional argument defaults to
                    // null, so the choice rests only on the repository and the selector's own
                    // state. Example: with repositories A, B, C and a selector accepting B and C,
                    // B is used and C is never asked about.
                    if (RepoSelector.UseRepository(checkRepo))
                    {
                        usingRepo = checkRepo;
                        break;
                    }
                }
                // Reached when the selector accepts none of the repositories.
                if (usingRepo == null)
                {
                    throw new OperationException("Could not work out the repository to use for training.");
                }
                return usingRepo;
            }
        }

        public RepositoryDatasourceEnum RepositoryDatasource
        {
            get
            {
                // Fixed value regardless of which wrapped repository a call would be routed to.
                return RepositoryDatasourceEnum.NotApplicable;
            }
        }

        /// <summary>
        /// Validates the arguments passed in.
        /// </summary>
        private void ValidateArgs()
        {
            // Runs once from each constructor, stating the preconditions that the collection is
            // non-null and holds at least one repository.
            Validation.Ck((v) =>
            {
                v.NullThrow("The repositories must not be null.", _repositories);
                v.True("There must be at least 1 repository.", _repositories.Any());
            });
        }

        /// <summary>
        /// Adds a message on the conversation.
        /// </summary>
        /// <param name="subject">The subject of the conversation.</param>
        /// <param name="qa">The question and answer to add.</param>
        /// <param name="user">The user adding the message.</param>
        /// <returns>The conversation.</returns>
        public Task<Conversation> AddMessageOnConversationAsync(
                                        string subject,
                                        ConversationQuestionAnswer qa,
                                        AuthUser user)
        {
            // Selection runs here before any repository is reached. Because this method is not
            // async, an exception from selection (no selector set, or no repository accepted) is
            // thrown directly to the caller rather than through the returned Task.
            return this.Repository.AddMessageOnConversationAsync(subject, qa, user);
        }

        // Generate the repository call functions, easy, no repeating.
        public Task<IEnumerable<Course>> FindCoursesAsync(
                                            Course courseToFind,
                                            AuthUser user,
                                            FindTypeEnum searchType = FindTypeEnum.And,
                                            PagingContext pagingContext = null) => Repository.FindCoursesAsync(courseToFind, user, searchType, pagingContext);

        /// <summary>
        /// These default values repeat the interface's; a caller holding the interface type gets
        /// the interface defaults, so both must stay identical for calls to behave the same either
        /// way.
        /// </summary>
        public Task<IEnumerable<Enrollment>> FindEnrollmentsAsync(
                                                    Enrollment useToFind,
                                                    AuthUser user,
                                                    EnrollmentStateEnum stateFilter =
                                                                EnrollmentStateEnum.Completed |
                                                                EnrollmentStateEnum.Active,
                                                    FindTypeEnum findTypeEnum = FindTypeEnum.And,
                                                    PagingContext pagingContext = null) => Repository.FindEnrollmentsAsync(useToFind, user, stateFilter, findTypeEnum, pagingContext);

        public Task<IEnumerable<Course>> GetAvailableCoursesAsync(AuthUser user) => Repository.GetAvailableCoursesAsync(user);

        public Task<Conversation> GetConversationAsync(
                                            string conversationId,
                                            AuthUser user) => Repository.GetConversationAsync(conversationId, user);


        public Task DeleteConversationAsync(
                                        string conversationId,
                                        AuthUser user) => Repository.DeleteConversationAsync(conversationId, user);

        public Task<Course> GetCourseAsync(
                                    string courseId,
                                    int siteId,
                                    AuthUser user) => Repository.GetCourseAsync(courseId, siteId, user);



        public Task<IEnumerable<CourseValue>> GetCourseValuesAsync(
                                                    string courseid,
                                                    int siteId) => Repository.GetCourseValuesAsync(courseid, siteId);
        public Task<Group> GetGroupAsync(
                                    string groupId) => Repository.GetGroupAsync(groupId);

        public Task<IEnumerable<GroupResource>> GetGroupResourcesAsync(
                                            string groupId) => Repository.GetGroupResourcesAsync(groupId);

        /// <summary>
        /// Calls that carry no user are routed exactly like the others, since the selector is never
        /// given a user in any case.
        /// </summary>
        public Task<JobFunction> GetJobFunctionOnIdAsync(string id) => Repository.GetJobFunctionOnIdAsync(id);
        public Task<IEnumerable<JobFunction>> GetJobFunctionsAsync() => Repository.GetJobFunctionsAsync();

        public Task<Enrollment> GetEnrollmentAsync(string enrollmentid,
                                                            AuthUser user) => Repository.GetEnrollmentAsync(enrollmentid, user);

        public Task<Group> GetUserGroupAsync(AuthUser user) => Repository.GetUserGroupAsync(user);


        /// <summary>
        /// Check the health levels on all repositories..
        /// </summary>
        public async Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync()
        {
            // This starting value only survives if the sequence yields nothing; otherwise the
            // first repository's result overwrites it.
            ConfigurationConstants.HealthCheckEnum check = ConfigurationConstants.HealthCheckEnum.Good;

            foreach (var repo in _repositories)
            {
                // Repositories are checked one after another, not in parallel, and an exception
                // from any of them propagates and ends the whole check.
                check = await repo.HealthCheckAsync().ConfigureAwait(false);
                // The first Good result stops the loop, so the overall result is Good if any
                // repository checked is healthy; otherwise it is the last repository's status.
                // Example: results X then Good give Good without asking a third; results X then Y,
                // neither Good, give Y.
                if (check == ConfigurationConstants.HealthCheckEnum.Good)
                {
                    break;
                }
            }

            return check;
        }

        /// <summary>
        /// Sets the repository selector to use.
        /// </summary>
        /// <param name="repoSelector">The repository selector to use.</param>
        public void SetRepositorySelector(ITrainingRepositorySelector repoSelector)
        {
            // Not checked for null here; a null selector makes every routed call fail at
            // selection. A replacement takes effect on the next routed call.
            _repositorySelector = repoSelector;
        }

        /// <summary>
        /// Gets the repository selector.
        /// </summary>
        private ITrainingRepositorySelector RepoSelector
        {
            get
            {
                // The not-set check runs on every access, not once, since the selector can be set
                // or replaced at any time.
                Validation.Ck((v) =>
                {
                    v.Null("The repository selector was not set. Need to use the SetRepositorySelector method to do this.", _repositorySelector);
                });
                return _repositorySelector;
            }
        }

        /// <summary>
        /// Which repository records the start is decided only by the selector; the user passed in
        /// plays no part in that choice.
        /// </summary>
        public Task<Enrollment> StartTrainingAsync(string enrollmentId, AuthUser user) => Repository.StartTrainingAsync(enrollmentId, user);


        public Task<Enrollment> CompleteCourseOfflineAsync(
                                            CompleteCourseOfflineRequest toUpdate,
                                            AuthUser user) => Repository.CompleteCourseOfflineAsync(toUpdate, user);

        public Task<IEnumerable<Conversation>> GetUserConversationsAsync(AuthUser user) => Repository.GetUserConversationsAsync(user);

        // Global training.

        public Task<String> CreateGlobalCourse(GlobalCourse course) => Repository.CreateGlobalCourse(course);

        /// <summary>
        /// The global-course members are routed like the rest, so one selector governs both
        /// per-user and global data.
        /// </summary>
        public Task<bool> UpdateGlobalCourse(GlobalCourse course) => Repository.UpdateGlobalCourse(course);

        public Task<GlobalCourse> GetGlobalCourse(string courseId) => Repository.GetGlobalCourse(courseId);

        public Task<bool> DeleteGlobalCourse(string courseId) => Repository.DeleteGlobalCourse(courseId);

        public Task<bool> PublishGlobalCourse(GlobalCourse course, IEnumerable<GlobalCourseDistribution> toPublish) => Repository.PublishGlobalCourse(course, toPublish);

        public Task<IEnumerable<GlobalCourse>> GetGlobalCourses() => Repository.GetGlobalCourses();
        public Task<GuideInfoCollectionReource> GetGuideInfoAsync() => Repository.GetGuideInfoAsync();

        public Task<IEnumerable<TrainingCoordinator>> GetTrainingCoordinatorsAsync(AuthUser user) => Repository.GetTrainingCoordinatorsAsync(user);

        public Task SetPushNotificationEndpoint(string endpointARN, AuthUser user) => Repository.SetPushNotificationEndpoint(endpointARN, user);

        /// <summary>
        /// As with every member, ownerId is passed through untouched and has no say in which
        /// repository is chosen.
        /// </summary>
        public Task<bool> UpdateAccountInformation(AccountInformation accountInformation, string ownerId) => Repository.UpdateAccountInformation(accountInformation, ownerId);

    }
}
