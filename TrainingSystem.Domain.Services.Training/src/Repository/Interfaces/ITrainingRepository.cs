using System.Collections.Generic;
using System.Threading.Tasks;

using Common.Configuration;
using static Common.Configuration.ConfigurationConstants;
using TrainingSystem.Domain.Models;
using static TrainingSystem.Domain.Services.Training.TrainingServiceConstants;
using static Common.Cache.CacheConstants;

namespace TrainingSystem.Domain.Services.Training.Repository.Interfaces
{
    /// <summary>
    /// Provides a way to get and act on core objects in the training service.
    /// </summary>
    public interface ITrainingRepository
    {
        /// <summary>
        /// Provides the Repository datasource used, to identify if from a legacy DB
        /// (MySQL) or the new MSSQL.
        /// </summary>
        RepositoryDatasourceEnum RepositoryDatasource { get; }

        /// <summary>
        /// Method returns guide, buttons and actions here not just help...
        /// </summary>
        Task<GuideInfoCollectionReource> GetGuideInfoAsync();

        /// <summary>
        /// Gets the courses available to the given user.
        /// </summary>
        /// <param name="user">The user to get the available courses for.</param>
        /// <returns>A collection of training course for that user (if any).</returns>
        Task<IEnumerable<Course>> GetAvailableCoursesAsync(AuthUser user);

        /// <summary>
        /// Gets the course attributes available for selection, as defined in the corporate training
        /// administration syste,.
        /// </summary>
        /// <param name="courseid">
        /// The courseid to retrieve the attributes for. Can be null if the user wants the default
        /// selection list.</param>
        /// <param name="siteId">
        /// The site to retrieve  the selection list for.
        /// </param>
        Task<IEnumerable<CourseValue>> GetCourseValuesAsync(
                                                    string courseid,
                                                    int siteId);

        /// <summary>
        /// Attempts to find the the user who has the given enrollmentid.
        /// </summary>
        /// <param name="enrollmentid">The enrollment id to check for.</param>
        /// <param name="user">The user who should own this enrollment or is admin (can be null).</param>
        /// <returns>The appropriate user or null if this can't be done.</returns>
        Task<Enrollment> GetEnrollmentAsync(string enrollmentid, AuthUser user);

        /// <summary>
        /// Attempts to start the training on the given enrollment, by setting the relevant event id.
        /// </summary>
        /// <param name="enrollmentId">The id of the enrollment to try and record the event for.</param>
        /// <param name="user">The user attempting to start training.</param>
        /// <returns>The eventId for the record.</returns>
        Task<Enrollment> StartTrainingAsync(string enrollmentId, AuthUser user);

        /// <summary>
        /// Finds / Looks for, enrollments, through the added criterias.
        /// </summary>
        /// <param name="useToFind">
        /// The enrollment used to search by translated into the appropriately translated types.
        /// So for a DateTime.MinValue, that would mean, we don't filter by that.
        /// Please use the appropriate filters for the object.
        /// </param>
        /// <param name="user">
        /// The user to find training for. Must not be null. The result should only be the same as this
        /// user, or those of the group this user is a coordinator of.
        /// </param>
        /// <param name="stateFilter">
        /// Teh state filter enum. By default completed+active. This can combined with FindType.AndWithState, to produce additional filters that need to be added on
        /// the server side. This can allow for a combination, that produces things like "courses with enrollments that have not been completed".
        /// Other examples would be "completed with ivc offline" vs "completed online" etc.
        /// The results returned should not be filtered by these fields by default, but can be.
        /// </param>
        /// <param name="findTypeEnum">
        /// How we find the criteria above. By default And (i.e. all criteria must match), but we
        /// could use an Or or another type.
        ///</param>
        /// <pagingContext>
        /// The paging context to use if we are using pagination logic. If null we should not assume paging logic is to be used.
        /// </pagingContext>
        /// <returns>The list of enrollments matching the criteria given.</returns>
        Task<IEnumerable<Enrollment>> FindEnrollmentsAsync(
                                            Enrollment useToFind,
                                            AuthUser user,
                                            EnrollmentStateEnum stateFilter = EnrollmentStateEnum.Completed | EnrollmentStateEnum.Active,
                                            FindTypeEnum findTypeEnum = FindTypeEnum.And,
                                            PagingContext pagingContext = null);

        /// <summary>
        /// Gets the user group this user belongs to.
        /// </summary>
        /// <param name="user">The user to get the group for.</param>
        /// <returns>The group name, if set.</returns>
        Task<Group> GetUserGroupAsync(AuthUser user);

        /// <summary>
        /// Gets the given job function on the id.
        /// </summary>
        /// <param name="id">The id of the jobfunction to fetch.</param>
        Task<JobFunction> GetJobFunctionOnIdAsync(string id);

        /// <summary>
        /// Provides a way for a service to get all the job functions. This
        /// may make a call to the server etc, so should be async.
        /// </summary>
        /// <returns>A task to wait on which will be complete when
        /// all the job functions are retrieved.</returns>
        Task<IEnumerable<JobFunction>> GetJobFunctionsAsync();

        /// <summary>
        /// Gets the group associated wtih the group id given.
        /// </summary>
        /// <param name="groupId">The group id to retrieve the group for.</param>
        /// <returns>The group item for this group id.</returns>
        Task<Group> GetGroupAsync(string groupId);

        /// <summary>
        /// Performs a health check on the repository.
        /// </summary>
        /// <returns>A Task to wait on - if no exception then everything is ok, otherwise the repository can
        /// be assumed to be bad.</returns>
        Task<HealthCheckEnum> HealthCheckAsync();

        /// <summary>
        /// Gets a collection of group resource associated with the group.
        /// </summary>
        /// <param name="groupId">The id of the group to retrieve the resources for.</param>
        /// <returns>A task to wait on, with the result being the list of resources OR an exception (if something went wrong, such
        /// as the resource no longer existing).</returns>
        Task<IEnumerable<GroupResource>> GetGroupResourcesAsync(string groupId);


        /// <summary>
        /// Provides a way to find courses via the query object given.
        /// </summary>
        /// <param name="courseUsedToFind">
        /// The course used to find, if id is empty then it means we do not filter on ID, similiarly for the sites. These are
        /// aspects of the neon side which should be more automatic.
        /// </param>
        /// <param name="pagingContext">The paging context to use.</param>
        /// <returns>The list of courses.</returns>
        Task<IEnumerable<Course>> FindCoursesAsync(
                                            Course courseUsedToFind,
                                            AuthUser user,
                                            FindTypeEnum searchType = FindTypeEnum.And,
                                            PagingContext pagingContext = null);

        /// <summary>
        /// Completes a course on a given enrollment (if possible).
        /// </summary>
        /// <param name="toUpdate">The enrollment to update.</param>
        /// <param name="user">The user changing the enrollment.</param>
        Task<Enrollment> CompleteCourseOfflineAsync(
                            CompleteCourseOfflineRequest toUpdate,
                            AuthUser user);

        /// <summary>
        /// Gets the course for the given site id, which should be particularized
        /// to the culture on the site, as appropriate.
        /// </summary>
        /// <param name="courseId">The course id to load.</param>
        /// <param name="siteId">The site id the course is to load on.</param>
        /// <param name="user">
        /// The user. If null, then the roles are not checked for enrollment etc.
        /// </param>
        /// <returns>The course.</returns>
        Task<Course> GetCourseAsync(string courseId, int siteId, AuthUser user);

        /// <summary>
        /// Adds a message to the conversation. The conversationId should be added to the
        /// answer. If its not then Exception is thrown on some systems (i.e. our guide
        /// system). You can also pass in a null for the converstation ID - which should indicate
        /// that a new conversation is being created.
        /// </summary>
        /// <param name="subject">The subject of the conversation (used if a new one is created).</param>
        /// <param name="questionAnswer">The converstation (question and answer with the attachments).</param>
        /// <param name="user">The user doing this. This must not be null.</param>
        /// <returns>The conversation created.</returns>
        Task<Conversation> AddMessageOnConversationAsync(
                                        string subject,
                                        ConversationQuestionAnswer questionAnswer,
                                        AuthUser user);

        /// <summary>
        /// Gets the conversation with the given conversation id in given.
        /// </summary>
        /// <returns>The conversation associated with that id</returns>
        Task<Conversation> GetConversationAsync(
                                            string conversationId,
                                            AuthUser user);

        /// <summary>
        /// Provides a way to delete the conversation.
        /// </summary>
        /// <param name="conversationId">The conversation id to delete.</param>
        /// <param name="user">The user doing the deletion. This must not be nuill.</param>
        Task DeleteConversationAsync(
                                        string conversationId,
                                        AuthUser user);

        /// <summary>
        /// Gets the conversations associated with the given user.
        /// </summary>
        /// <param name="user">The user to get the conversations for. This must not be null.</param>
        Task<IEnumerable<Conversation>> GetUserConversationsAsync(AuthUser user);


        /// <summary>
        /// Gets the training coordinators relevant to the given user.
        /// </summary>
        Task<IEnumerable<TrainingCoordinator>> GetTrainingCoordinatorsAsync(AuthUser user);

        /// <summary>
        /// Sets the push notification endpoint to use to stream notifications to the associated device for the given user.
        /// </summary>
        /// <param name="endpointARN">The endpoint Amazon resource name to associate to streaming notifications.</param>
        /// <param name="user">The auth user on whose behalf the user will be acting.</param>
        Task SetPushNotificationEndpoint(string endpointARN, AuthUser user);

        /// <summary>
        /// Pass in the course with all related elements.
        /// </summary>
        /// <param name="course">The course to create.</param>
        /// <returns>The course with the id of the associated course.</returns>
        Task<string> CreateGlobalCourse(GlobalCourse course);

        /// <summary>
        /// Update the passed in course, the course is identified by the id.
        /// </summary>
        /// <param name="course">The course including the updated fields.</param>
        Task<bool> UpdateGlobalCourse(GlobalCourse course);


        /// <summary>
        /// Return the course based on the passed in id.
        /// </summary>
        /// <param name="courseId">The coooeId, can be null which will return all gmaseObjects.</param>
        /// <returns>The returned course, or a list of all gmaseObjects, including all related objects.</returns>
        Task<GlobalCourse> GetGlobalCourse(string courseId);

        /// <summary>
        /// Set the flag for the course on the Database to remove the course.
        /// </summary>
        /// <param name="courseId">The id of the course passed in to delete.</param>
        Task<bool> DeleteGlobalCourse(string courseId);

        /// <summary>
        /// Publish the gmase course for all the distribution records passed in.
        /// </summary>
        /// <param name="course">The core course data to write.</param>
        /// <param name="toPublish">The list of distribution records to write, to no override existing records, set to null.</param>
        Task<bool> PublishGlobalCourse(GlobalCourse course, IEnumerable<GlobalCourseDistribution> toPublish);

        /// <summary>
        /// Return all the global courses.
        /// </summary>
        /// <returns>The returned courses.</returns>
        Task<IEnumerable<GlobalCourse>> GetGlobalCourses();

        /// <summary>
        /// Update the account (site) information with the information passed in.
        /// </summary>
        /// <param name="accountInformation">The account information to overwrite the existing account.</param>
        /// <param name="ownerId">The account owner Id to use.</param>
        /// <returns>Whether the operation succeded.</returns>
        Task<bool> UpdateAccountInformation(AccountInformation accountInformation, string ownerId);

    }
}
