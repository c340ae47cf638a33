/*
 * Implements the training repository against the live training server and the SCORM engine; both
 * clients are taken from the global DI container when the repository is built. Most read methods
 * forward one call to the training client and pass the result through CheckResult, which turns a
 * null into a NotFoundException whose message names the requested id. Writes and deletes return
 * what the client returns, or nothing. GetCourseAsync is built on FindCoursesAsync, and
 * CompleteCourseOfflineAsync is the one method that uses both clients in turn. HealthCheckAsync
 * maps the server's version status lines to GOOD or ERROR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Error;
using Common.Error.Exceptions;
using Common.Configuration;
using Microsoft.Extensions.DependencyInjection;


using TrainingSystem.Domain.Services.Training.Repository.Interfaces;
using TrainingSystem.Domain.Client.Train;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;
using Common.Configuration.Interfaces;

namespace TrainingSystem.Domain.Services.Training.Repository.Implementations
{
    public class WebAPITrainingRepository : ITrainingRepository
    {
        private ITrainingServerClient _client;
        private ITrainingScormCSClient _scormClient;

        public WebAPITrainingRepository()
        {
            // ConfigurationConstants.DI must already be built, for example through
            // MobileSysInit.Configure, before this constructor runs. MobileDIConfig registers both
            // clients as transient, so each repository gets its own client instances.
            _client = ConfigurationConstants.DI.GetService<ITrainingServerClient>();
            _scormClient = ConfigurationConstants.DI.GetService<ITrainingScormCSClient>();

            // Validates at construction, so a missing DI registration shows up here instead of on
            // the first call.
            ValidateArgs();
        }

        public TrainingServiceConstants.RepositoryDatasourceEnum RepositoryDatasource => TrainingServiceConstants.RepositoryDatasourceEnum.LiveData;

        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.NullFatal("The training client cannot be null. Is it setup in DI?", _client);
                v.NullFatal("The training scorm client cannot be null. Is it setup in DI?", _scormClient);
            });
        }

        public async Task<JobFunction> GetJobFunctionOnIdAsync(string Id)
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            JobFunction r = await _client.GetJobFunctionByIdAsync(Id).ConfigureAwait(false);

            return CheckResult(r, "Could not find Job Function with Id: " + Id);
        }

        public async Task<IEnumerable<JobFunction>> GetJobFunctionsAsync()
        {
            var r = await _client.GetJobFunctionsAsync().ConfigureAwait(false);

            return CheckResult(r, "No Job functions found");
        }

        public async Task<IEnumerable<Course>> GetAvailableCoursesAsync(AuthUser user)
        {
            var r = await _client.GetCoursesAsync().ConfigureAwait(false);

            // user.Id is read while the message is built, before CheckResult runs, so user must
            // not be null even when courses are found.
            return CheckResult(r, "No available courses for userId: " + user.Id);
        }

        public async Task<IEnumerable<CourseValue>> GetCourseValuesAsync(string courseid, int siteId)
        {
            // Always requests values for the Course content type.
            var r = await _client.GetCourseValuesAsync(ContentTypeEnum.Course, courseid).ConfigureAwait(false);

            return CheckResult(r, "No course values for courseType: courseId: " + courseid + ".");
        }

        public async Task<Enrollment> GetEnrollmentAsync(string enrollmentid, AuthUser user)
        {
            var r = await _client.GetEnrollmentByIdAsync(enrollmentid).ConfigureAwait(false);

            return CheckResult(r, "Could not find enrollment with id: " + enrollmentid + ".");
        }

        public async Task<IEnumerable<Enrollment>> FindEnrollmentsAsync(Enrollment useToFind, AuthUser user, EnrollmentStateEnum stateFilter = EnrollmentStateEnum.Both, FindTypeEnum findTypeEnum = FindTypeEnum.StartsWith, PagingContext pagingContext = null)
        {
            // Packs the four arguments into one request for the server; null paging is passed
            // through as is.
            var findRequest = new FindEnrollmentRequest()
            {
                Enrollment = useToFind,
                SearchType = findTypeEnum,
                Paging = pagingContext,
                EnrollmentState = stateFilter
            };

            var r = await _client.FindEnrollmentsAsync(findRequest).ConfigureAwait(false);

            return CheckResult(r, "Could not find enrollments.");
        }

        public async Task<Enrollment> StartTrainingAsync(string enrollmentId, AuthUser user)
        {
            var r = await _client.StartCourseAsync(enrollmentId).ConfigureAwait(false);

            // As in GetAvailableCoursesAsync, the message reads user.Id before the result is
            // checked, so user must not be null.
            return CheckResult(r, "Could not find enrollment with Id: " + enrollmentId + ", with user Id: " + user.Id + ".");
        }

        public async Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync()
        {
            // Starts as ERROR, so a null version result, or any status line containing "Fail",
            // leaves ERROR in place.
            ConfigurationConstants.HealthCheckEnum ret = ConfigurationConstants.HealthCheckEnum.ERROR;

            try
            {
                var v = await _client.VersionAsync().ConfigureAwait(false);

                if (v != null)
                {
                    // String.Contains is case-sensitive: statuses ["Db: OK", "Cache: Failed"] give
                    // ERROR, but a line reading "cache failed" would still count as GOOD.
                    var hasFailErrors = v.Status.Where(x => x.Contains("Fail")).Any();

                    if (!hasFailErrors)
                    {
                        ret = ConfigurationConstants.HealthCheckEnum.GOOD;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the client is rethrown wrapped, with the original as the
                // inner exception, so a client failure never shows up as an ERROR result.
                throw new OperationException("Error getting version.", e);
            }

            return ret;
        }

        public async Task<Course> GetCourseAsync(string courseId, int siteId, AuthUser user)
        {
            Course ret = null;

            // An exact search, so an id that prefixes other ids matches only its own course.
            var r = await FindCoursesAsync(new Course()
            {
                Id = courseId

            }, user, FindTypeEnum.Exact);

            // FindCoursesAsync already throws on a null result, so this branch mainly turns an
            // empty list into NotFoundException; with several matches, the first one is returned.
            if (r != null && r.Count() > 0)
            {
                ret = r.First();
            }
            else
            {
                throw new NotFoundException("Could not find course with Id: " + courseId + ".");
            }
            return ret;
        }

        public async Task<IEnumerable<Course>> FindCoursesAsync(Course courseToFind, AuthUser user, FindTypeEnum searchType = FindTypeEnum.StartsWith, PagingContext pagingContext = null)
        {
            var findRequest = new FindCourseRequest()
            {
                Course = courseToFind,
                SearchType = searchType
            };


            var r = await _client.FindCoursesAsync(findRequest);

            return CheckResult(r, "Could not find any courses.");
        }

        public async Task<Group> GetUserGroupAsync(AuthUser user)
        {
            var r = await _client.UserGroupAsync(user.Id);

            return CheckResult(r, "Could not get the group for user with Id: " + user.Id + ".");
        }

        public async Task<Group> GetGroupAsync(string groupId)
        {
            var r = await _client.GroupAsync(groupId);

            return CheckResult(r, "Could not get the group with Id: " + groupId + ".");
        }

        public async Task<IEnumerable<GroupResource>> GetGroupResourcesAsync(string groupId)
        {
            var r = await _client.GroupResourcesAsync(groupId);

            return CheckResult(r, "Could not get the group resources with Id: " + groupId + ".");
        }

        public async Task<Conversation> AddMessageOnConversationAsync(string subject, ConversationQuestionAnswer qa, AuthUser user)
        {
            // No CheckResult here, so a null conversation from the client reaches the caller as
            // null.
            return await _client.AppendMessageToConversationAsync(subject, qa);
        }

        public async Task<Conversation> GetConversationAsync(string conversationId, AuthUser user)
        {
            var r = await _client.GetConversationByIdAsync(conversationId);

            return CheckResult(r, "Could not find conversation with Id: " + conversationId + ".");
        }

        public async Task<IEnumerable<Conversation>> GetUserConversationsAsync(AuthUser user)
        {
            var r = await _client.GetConversationsByUserAsync();

            return CheckResult(r, "No conversations available.");
        }

        public async Task DeleteConversationAsync(string conversationId, AuthUser user)
        {
            // Returns no result; any failure comes only from the client call.
            await _client.DeleteConversationByIdAsync(conversationId);
        }

        public virtual async Task<Enrollment> CompleteCourseOfflineAsync(CompleteCourseOfflineRequest toUpdate, AuthUser user)
        {
            // The server call runs first, so if it throws, the SCORM engine is never sent the
            // results.
            await _client.CompleteCourseOfflineAsync(toUpdate);

            // toUpdate.Enrollment must be non-null; its numeric SiteId is sent to the SCORM client
            // as a string.
            await _scormClient.RecordResultsInScormAsync(toUpdate.Enrollment.Id, toUpdate.Enrollment.SiteId.ToString(), toUpdate.ScormData);

            return null;
        }

        /// <summary>
        /// Only null is rejected: an empty collection is not null, so it is returned as is rather
        /// than raising NotFoundException.
        /// </summary>
        private TRet CheckResult<TRet>(TRet ret, string msg)
        {
            if (ret == null)
            {
                throw new NotFoundException(msg);
            }

            return ret;
        }

        #region unimplemented 
        public Task<bool> UpdateGlobalCourse(GlobalCourse course)
        {
            throw new System.NotImplementedException();
        }
        public Task<GlobalCourse> GetGlobalCourse(string courseId)
        {
            throw new System.NotImplementedException();
        }
        public Task<bool> DeleteGlobalCourse(string courseId)
        {
            throw new System.NotImplementedException();

        }
        public Task<bool> PublishGlobalCourse(Models.GlobalCourse course, IEnumerable<GlobalCourseDistribution> toPublish)
        {
            throw new System.NotImplementedException();
        }

        public Task<string> CreateGlobalCourse(GlobalCourse course)
        {
            throw new System.NotImplementedException();
        }

        public Task<IEnumerable<GlobalCourse>> GetGlobalCourses()
        {
            throw new System.NotImplementedException();
        }

        public Task<bool> UpdateAccountInformation(Models.AccountInformation accountInformation, string ownerId)
        {
            throw new System.NotImplementedException();
        }
        #endregion

        #region tv methods
        public async Task<GuideInfoCollectionReource> GetGuideInfoAsync()
        {
            // Same null-to-NotFoundException check as the other reads.
            var r = await _client.GuidesAsync();

            return CheckResult(r, "No guides available.");
        }

        public async Task<IEnumerable<TrainingCoordinator>> GetTrainingCoordinatorsAsync(AuthUser user)
        {
            var r = await _client.GetTrainingCoordinatorsByUserAsync();

            return CheckResult(r, "No training coordinators available.");
        }

        public async Task SetPushNotificationEndpoint(string endpointARN, AuthUser user)
        {
            // Forwards the endpoint string unchanged to the training client's SubscribeAsync and
            // returns no result.
            await _client.SubscribeAsync(endpointARN);
        }


        #endregion
    }
}
