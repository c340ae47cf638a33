/*
 * Serves training data from a pass-through repository and keeps each successful read in a cache,
 * so the last good answer can be given back when the remote side later reports the item as not
 * found. Each wrapped method awaits the inner repository, writes the result under a key built from
 * the method and its arguments, and on failure hands the exception and the same key to
 * HandleError. HandleError reads the cache only for a NotFoundException with a key. A
 * NotFoundException without a key is rethrown, and every other exception is wrapped in an
 * OperationException. Starts, writes and deletes go straight through without caching, and the
 * global course and account members throw NotImplementedException.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;
using TrainingSystem.Domain.Services.Training.Repository.Interfaces;
using Common.Cache.Interfaces;
using Common.Configuration;
using Common.Error.Exceptions;
using Common.Utility;
using Common.Notification;
using Common.Error;
using System;
using System.Linq;

namespace TrainingSystem.Domain.Services.Training.Repository.Implementations
{
    /// <summary>
    /// Decorates another ITrainingRepository: the inner repository does the work and this class
    /// adds the cache writes and the not-found fallback, while RepositoryDatasource always reports
    /// Mobile.
    /// </summary>
    public class MobileTrainingRepository : ITrainingRepository
    {
        /// <summary>
        /// Shared store for last good results; keys are plain strings, so a key must be spelled the
        /// same where it is written and where HandleError reads it back.
        /// </summary>
        ICache _cache;
        /// <summary>
        /// Inner repository that every data call is forwarded to.
        /// </summary>
        ITrainingRepository _passThruApiRepo;
        public TrainingServiceConstants.RepositoryDatasourceEnum RepositoryDatasource { get { return TrainingServiceConstants.RepositoryDatasourceEnum.Mobile; } }

        /// <summary>
        /// Both dependencies are stored before Validation.Ck runs its Null checks on the fields,
        /// with the message given for each.
        /// </summary>
        public MobileTrainingRepository(ICache cache, ITrainingRepository passThruAPIRepository)
        {
            _cache = cache;
            _passThruApiRepo = passThruAPIRepository;
            
            Validation.Ck(v =>
            {
                v.Null("Cache is required.", _cache);
                v.Null("Pass thru training repository is required.", _passThruApiRepo);
            });
        }

        /// <summary>
        /// The key has no argument part, so one entry holds the whole job function list; a later
        /// NotFoundException returns that list, or a NotFoundException naming the key when nothing
        /// was stored.
        /// </summary>
        public async Task<IEnumerable<JobFunction>> GetJobFunctionsAsync()
        {
            IEnumerable<JobFunction> ret = null;
            try
            {
                // ConfigureAwait(false) lets the rest of the method, including the cache write,
                // continue without returning to the caller's synchronization context.
                ret = await _passThruApiRepo.GetJobFunctionsAsync()
                                            .ConfigureAwait(false);

                // Written only after a successful call, so a failed call never overwrites the last
                // good list; ret is passed even when the inner call returned null.
                _cache.CreateCacheEntry("RetrieveAndMapAllJobFunctionsAsync", ret);
            }
            catch (System.Exception x)
            {
                ret = HandleError<IEnumerable<JobFunction>>("RetrieveAndMapAllJobFunctionsAsync", x);
            }

            return ret;
        }

        /// <summary>
        /// Cached per user: for a user whose Id is 42 the key is
        /// RetrieveAndMapAvailableCoursesAsync_42. user.Id is read in the catch block as well, so a
        /// null user ends in a NullReferenceException from there.
        /// </summary>
        public async Task<IEnumerable<Course>> GetAvailableCoursesAsync(AuthUser user)
        {
            IEnumerable<Course> ret = null;

            try
            {
                ret = await _passThruApiRepo.GetAvailableCoursesAsync(user)
                                            .ConfigureAwait(false);

                _cache.CreateCacheEntry("RetrieveAndMapAvailableCoursesAsync_" + user.Id, ret);
            }
            catch (System.Exception x)
            {
                ret = HandleError<IEnumerable<Course>>("RetrieveAndMapAvailableCoursesAsync_" + user.Id, x);
            }

            return ret;
        }

        public async Task<IEnumerable<CourseValue>> GetCourseValuesAsync(string courseid, int siteId)
        {
            IEnumerable<CourseValue> ret = null;

            try
            {
                ret = await _passThruApiRepo.GetCourseValuesAsync(courseid, siteId)
                                            .ConfigureAwait(false);

                // The key holds the course id and the site id, so the same course at another site
                // never answers from this entry.
                _cache.CreateCacheEntry("RetrieveAndMapCourseValuesAsync_" + courseid + "_" + siteId, ret);
            }
            catch (System.Exception x)
            {
                // Same key as the write above, so a not-found answer falls back to the values last
                // read for this course and site.
                ret = HandleError<IEnumerable<CourseValue>>("RetrieveAndMapCourseValuesAsync_" + courseid + "_" + siteId, x);
            }

            return ret;
        }

        /// <summary>
        /// Id goes into the key by interpolation; a null Id gives
        /// RetrieveAndMapJobFunctionOnIdAsync_ with nothing after the underscore.
        /// </summary>
        public async Task<JobFunction> GetJobFunctionOnIdAsync(string Id)
        {
            JobFunction ret = null;

            try
            {
                ret = await _passThruApiRepo.GetJobFunctionOnIdAsync(Id)
                                            .ConfigureAwait(false);

                _cache.CreateCacheEntry($"RetrieveAndMapJobFunctionOnIdAsync_{Id}", ret);
            }
            catch (System.Exception x)
            {
                ret = HandleError<JobFunction>($"RetrieveAndMapJobFunctionOnIdAsync_{Id}", x);
            }

            return ret;
        }

        /// <summary>
        /// The key uses only the enrollment id; user is passed to the inner call but not to the
        /// key, so every user asking for the same enrollment shares one cached entry.
        /// </summary>
        public async Task<Enrollment> GetEnrollmentAsync(string enrollmentid, AuthUser user)
        {
            Enrollment ret = null;

            try
            {
                ret = await _passThruApiRepo.GetEnrollmentAsync(enrollmentid, user)
                                            .ConfigureAwait(false);

                _cache.CreateCacheEntry("RetrieveAndMapTrainingAsync_" + enrollmentid, ret);
            }
            catch (Exception x)
            {
                ret = HandleError<Enrollment>($"RetrieveAndMapTrainingAsync_{enrollmentid}", x);
            }

            return ret;
        }
        /// <summary>
        /// The key holds the state filter's name and useToFind.StudentId, e.g.
        /// FindEnrollmentAsync_InProcessOrNotStarted_S1 for student S1 with the default filter;
        /// findTypeEnum and pagingContext are not part of it, so calls differing only in those
        /// share one entry.
        /// </summary>
        public async Task<IEnumerable<Enrollment>> FindEnrollmentsAsync(Enrollment useToFind, AuthUser user, EnrollmentStateEnum stateFilter = EnrollmentStateEnum.InProcessOrNotStarted, FindTypeEnum findTypeEnum = FindTypeEnum.Exact, PagingContext pagingContext = null)
        {
            IEnumerable<Enrollment> ret = null;
            try
            {
                ret = await _passThruApiRepo.FindEnrollmentsAsync(useToFind, user, stateFilter, findTypeEnum, pagingContext)
                                            .ConfigureAwait(false);

                _cache.CreateCacheEntry($"FindEnrollmentAsync_{stateFilter.ToString()}_{useToFind.StudentId}", ret);
            }
            catch (Exception x)
            {
                ret = HandleError<IEnumerable<Enrollment>>($"FindEnrollmentAsync_{stateFilter.ToString()}_{useToFind.StudentId}", x);
            }

            return ret;
        }
        /// <summary>
        /// Starting training is not cached, and the keyless HandleError always throws, so any
        /// failure leaves this method as an exception.
        /// </summary>
        public async Task<Enrollment> StartTrainingAsync(string enrollmentId, AuthUser user)
        {
            Enrollment ret = null;
            try
            {
                ret = await _passThruApiRepo.StartTrainingAsync(enrollmentId, user)
                                             .ConfigureAwait(false);
            }
            catch (Exception x)
            {
                ret = HandleError<Enrollment>(x);
            }

            return ret;
        }        
        /// <summary>
        /// ret starts as Bad, but a failure goes through the keyless HandleError, which throws, so
        /// the returned value is always what the inner repository gave; RefConverter wraps the enum
        /// to meet HandleError's class constraint.
        /// </summary>
        public async Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync()
        {
            ConfigurationConstants.HealthCheckEnum ret = ConfigurationConstants.HealthCheckEnum.Bad;
            try
            {
                ret = await _passThruApiRepo.HealthCheckAsync().ConfigureAwait(false);
            }
            catch (Exception x)
            {
                ret = HandleError<RefConverter<ConfigurationConstants.HealthCheckEnum>>(x).Value;
            }

            return ret;
        }

        /// <summary>
        /// Builds a Course with only Id set, searches with it through FindCoursesAsync and takes
        /// the first match; a null or empty result throws NotFoundException, which is not caught
        /// here.
        /// </summary>
        public async Task<TrainingSystem.Domain.Models.Course> GetCourseAsync(string courseId, int siteId, AuthUser user)
        {
            Course ret = null;
            var found = await FindCoursesAsync(new Course() { Id = courseId }, user);

            if (found != null && found.Count() > 0)
            {
                ret = found.First();
                _cache.CreateCacheEntry($"GetCourseAsync_{courseId}", ret);
            }
            else
            {
                throw new NotFoundException($"Could not find course with Id: {courseId}.");
            }

            return ret;
        }
        /// <summary>
        /// No cache entry is written and the keyless HandleError is used, so a failed search always
        /// ends in a NotFoundException or an OperationException.
        /// </summary>
        public async Task<IEnumerable<Course>> FindCoursesAsync(Course courseToFind, AuthUser user, FindTypeEnum searchType = FindTypeEnum.Exact, PagingContext pagingContext = null)
        {
            IEnumerable<Course> ret = null;

            try
            {
                ret = await _passThruApiRepo.FindCoursesAsync(courseToFind, user, searchType, pagingContext)
                                            .ConfigureAwait(false);
            }
            catch (Exception x)
            {
                ret = HandleError<List<Course>>(x);
            }

            return ret;
        }
        /// <summary>
        /// The cache write is skipped for a null user, since its key needs user.Id; the inner call
        /// still receives the null user.
        /// </summary>
        public async Task<TrainingSystem.Domain.Models.Group> GetUserGroupAsync(AuthUser user)
        {
            Domain.Models.Group ret = null;

            try
            {
                ret = await _passThruApiRepo.GetUserGroupAsync(user)
                                                .ConfigureAwait(false);
                if (user != null)
                    _cache.CreateCacheEntry($"GetUserGroupAsync_{user.Id}", ret);
            }
            catch (Exception x)
            {
                ret = HandleError<Domain.Models.Group>(x);
            }

            return ret;
        }
        /// <summary>
        /// Cached by group id, but failures go through the keyless HandleError, so on failure the
        /// cache is not consulted.
        /// </summary>
        public async Task<TrainingSystem.Domain.Models.Group> GetGroupAsync(string groupId)
        {
            Domain.Models.Group ret = null;

            try
            {
                ret = await _passThruApiRepo.GetGroupAsync(groupId)
                                                .ConfigureAwait(false);
                _cache.CreateCacheEntry($"GetGroupAsync_{groupId}", ret);
            }
            catch (Exception x)
            {
                ret = HandleError<Domain.Models.Group>(x);
            }

            return ret;
        }
        public async Task<IEnumerable<TrainingSystem.Domain.Models.GroupResource>> GetGroupResourcesAsync(string groupId)
        {
            IEnumerable<Domain.Models.GroupResource> ret = null;

            try
            {
                ret = await _passThruApiRepo.GetGroupResourcesAsync(groupId)
                                                .ConfigureAwait(false);
                _cache.CreateCacheEntry($"GetGroupResourcesAsync_{groupId}", ret);
            }
            catch (Exception x)
            {
                ret = HandleError<IEnumerable<Domain.Models.GroupResource>>(x);
            }

            return ret;
        }
        /// <summary>
        /// Forwarded without caching; HandleError's return value is not used, and its keyless form
        /// throws in every case anyway.
        /// </summary>
        public async Task<Enrollment> CompleteCourseOfflineAsync(CompleteCourseOfflineRequest toUpdate, AuthUser user)
        {
            Enrollment ret = null;

            try
            {
                ret = await _passThruApiRepo.CompleteCourseOfflineAsync(toUpdate, user);
            }
            catch(Exception x)
            {
                HandleError<Enrollment>(x);
            }

            return ret;
        }

        /// <summary>
        /// As in CompleteCourseOfflineAsync, HandleError throws, so a failure surfaces as
        /// NotFoundException or OperationException.
        /// </summary>
        public async Task<Conversation> AddMessageOnConversationAsync(string subject, ConversationQuestionAnswer qa, AuthUser user)
        {
            try
            {
                return await _passThruApiRepo.AddMessageOnConversationAsync(subject, qa, user);
            }
            catch (System.Exception x)
            {
                HandleError<Conversation>(x);
                return null;
            }
        }

        /// <summary>
        /// Cached by conversation id only, so the fallback does not depend on which user asks.
        /// </summary>
        public async Task<Conversation> GetConversationAsync(string conversationId, AuthUser user)
        {
            try
            {
                var ret = await _passThruApiRepo.GetConversationAsync(conversationId, user);
                _cache.CreateCacheEntry("GetConversationAsync_" + conversationId, ret);
                return ret;
            }
            catch (System.Exception x)
            {
                return HandleError<Conversation>("GetConversationAsync_" + conversationId, x);
            }
        }

        /// <summary>
        /// Not wrapped: any exception from the inner repository reaches the caller unchanged, and
        /// no cache entry is removed here.
        /// </summary>
        public async Task DeleteConversationAsync(string conversationId, AuthUser user)
        {
            await _passThruApiRepo.DeleteConversationAsync(conversationId, user);
        }

        // Conversations
        public async Task<IEnumerable<Conversation>> GetUserConversationsAsync(AuthUser user)
        {
            try
            {
                var ret = await _passThruApiRepo.GetUserConversationsAsync(user);
                _cache.CreateCacheEntry("GetUserConversationsAsync_" + user.Id, ret);
                return ret;
            }
            catch (System.Exception x)
            {
                return HandleError<IEnumerable<Conversation>>("GetUserConversationsAsync_" + user.Id, x);
            }
        }

        /// <summary>
        /// Passes a null key, so this form never returns a value; every exception ends in a throw.
        /// </summary>
        private TRet HandleError<TRet>(Exception exception) where TRet : class
        {
            return HandleError<TRet>(null, exception);
        }
        /// <summary>
        /// Form for methods without a result: a NotFoundException is rethrown as is, anything else
        /// is wrapped in an OperationException with the original as inner exception.
        /// </summary>
        private void HandleError(Exception exception)
        {
            if (exception is NotFoundException)
            {
                throw exception;
            }
            else
            {
                throw new OperationException("Error retrieving from WebAPI.", exception);
            }
        }
        /// <summary>
        /// Example: GetJobFunctionOnIdAsync("7") fails with NotFoundException, the cache is read
        /// under RetrieveAndMapJobFunctionOnIdAsync_7 and the stored job function is returned; with
        /// nothing stored, a NotFoundException naming the key is thrown with the original inside.
        /// Any other exception type is never answered from the cache.
        /// </summary>
        private TRet HandleError<TRet>(string cacheKey, Exception exception) where TRet : class
        {
            TRet ret = null;

            if (exception is NotFoundException)
            {
                if (!string.IsNullOrEmpty(cacheKey))
                {
                    ret = _cache.GetCacheEntry<TRet>(cacheKey);
                    if (ret == null)
                    {
                        throw new NotFoundException($"{cacheKey} key was not in the cache.", exception);
                    }
                }
                else
                {
                    throw exception;
                }
            }
            else
            {
                throw new OperationException("Error retrieving from WebAPI.", exception);
            }
            return ret;
        }
        #region unimplemented 
        /// <summary>
        /// Every member in this region throws when called, before any Task is returned, so global
        /// course and account information calls fail at once on this repository.
        /// </summary>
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

        /// <summary>
        /// One key covers the whole guide collection, read back on NotFoundException.
        /// </summary>
        public async Task<GuideInfoCollectionReource> GetGuideInfoAsync()
        {
            GuideInfoCollectionReource ret = null;

            try
            {
                ret = await _passThruApiRepo.GetGuideInfoAsync()
                                            .ConfigureAwait(false);
                _cache.CreateCacheEntry($"GetGuideInfoAsync", ret);
            }
            catch (Exception x)
            {
                ret = HandleError<GuideInfoCollectionReource>($"GetGuideInfoAsync", x);
            }

            return ret;
        }

        /// <summary>
        /// Writes a per-user entry, but the error path passes no key, so a failure is never
        /// answered from the cache; a null user throws at user.Id.
        /// </summary>
        public async Task<IEnumerable<TrainingCoordinator>> GetTrainingCoordinatorsAsync(AuthUser user)
        {
            try
            {
                var ret = await _passThruApiRepo.GetTrainingCoordinatorsAsync(user);
                _cache.CreateCacheEntry("GetTrainingCoordinatorsAsync_" + user.Id, ret);
                return ret;
            }
            catch (System.Exception x)
            {
                return HandleError<IEnumerable<TrainingCoordinator>>(x);
            }
        }

        /// <summary>
        /// Uses the form without a result: a NotFoundException keeps its type, other failures
        /// become OperationException, and nothing is cached.
        /// </summary>
        public async Task SetPushNotificationEndpoint(string endpointARN, AuthUser user)
        {
            try
            {
                await _passThruApiRepo.SetPushNotificationEndpoint(endpointARN, user);
            }
            catch (Exception x)
            {
                HandleError(x);
            }
        }
    }
}
