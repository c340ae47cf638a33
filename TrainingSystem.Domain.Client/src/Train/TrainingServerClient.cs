// Routes are {BaseUrl}/{Action}, id parameters in the path, other values in the query.

using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;

namespace TrainingSystem.Domain.Client.Train
{
    /// <summary>
    /// The training web service client. Each request carries the user's (password flow) token.
    /// </summary>
    public partial class TrainingServerClient : BaseClient, ITrainingServerClient
    {
        public TrainingServerClient(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        private Task<TResult> SendAsync<TResult>(HttpMethod method, string path, object body, int expectedStatus, CancellationToken cancellationToken)
            => SendAsync<TResult>(TokenBuilder.UpdateAndSetTokenAsync, method, path, body, expectedStatus, cancellationToken);

        public Task<TrainingSystem.Domain.Models.Version> VersionAsync() => VersionAsync(CancellationToken.None);

        public Task<TrainingSystem.Domain.Models.Version> VersionAsync(CancellationToken cancellationToken)
            => SendAsync<TrainingSystem.Domain.Models.Version>(HttpMethod.Get, "/Version", null, 200, cancellationToken);

        public Task<GuideInfoCollectionReource> GuidesAsync() => GuidesAsync(CancellationToken.None);

        public Task<GuideInfoCollectionReource> GuidesAsync(CancellationToken cancellationToken)
            => SendAsync<GuideInfoCollectionReource>(HttpMethod.Get, "/Guides", null, 200, cancellationToken);

        public Task SubscribeAsync(string endpoint) => SubscribeAsync(endpoint, CancellationToken.None);

        public Task SubscribeAsync(string endpoint, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Post, "/Subscribe?endpoint=" + ConvertToString(endpoint), null, 201, cancellationToken);

        public Task<ObservableCollection<GroupResource>> GroupResourcesAsync(string groupid) => GroupResourcesAsync(groupid, CancellationToken.None);

        public Task<ObservableCollection<GroupResource>> GroupResourcesAsync(string groupid, CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<GroupResource>>(HttpMethod.Get, "/GroupResources/" + ConvertToString(groupid), null, 200, cancellationToken);

        public Task<Group> GroupAsync(string groupid) => GroupAsync(groupid, CancellationToken.None);

        public Task<Group> GroupAsync(string groupid, CancellationToken cancellationToken)
            => SendAsync<Group>(HttpMethod.Get, "/Group/" + ConvertToString(groupid), null, 200, cancellationToken);

        public Task<Group> UserGroupAsync(string userid) => UserGroupAsync(userid, CancellationToken.None);

        public Task<Group> UserGroupAsync(string userid, CancellationToken cancellationToken)
            => SendAsync<Group>(HttpMethod.Get, "/UserGroup/" + ConvertToString(userid), null, 200, cancellationToken);

        public Task<ObservableCollection<TrainingCoordinator>> GetTrainingCoordinatorsByUserAsync() => GetTrainingCoordinatorsByUserAsync(CancellationToken.None);

        public Task<ObservableCollection<TrainingCoordinator>> GetTrainingCoordinatorsByUserAsync(CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<TrainingCoordinator>>(HttpMethod.Get, "/GetTrainingCoordinatorsByUser", null, 200, cancellationToken);

        public Task<Conversation> GetConversationByIdAsync(string conversationid) => GetConversationByIdAsync(conversationid, CancellationToken.None);

        public Task<Conversation> GetConversationByIdAsync(string conversationid, CancellationToken cancellationToken)
            => SendAsync<Conversation>(HttpMethod.Get, "/GetConversationById/" + ConvertToString(conversationid), null, 200, cancellationToken);

        public Task DeleteConversationByIdAsync(string conversationid) => DeleteConversationByIdAsync(conversationid, CancellationToken.None);

        public Task DeleteConversationByIdAsync(string conversationid, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Delete, "/DeleteConversationById/" + ConvertToString(conversationid), null, 200, cancellationToken);

        public Task<ObservableCollection<Conversation>> GetConversationsByUserAsync() => GetConversationsByUserAsync(CancellationToken.None);

        public Task<ObservableCollection<Conversation>> GetConversationsByUserAsync(CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<Conversation>>(HttpMethod.Get, "/GetConversationsByUser", null, 200, cancellationToken);

        public Task<Conversation> AppendMessageToConversationAsync(string conversation_subject, ConversationQuestionAnswer body) => AppendMessageToConversationAsync(conversation_subject, body, CancellationToken.None);

        public Task<Conversation> AppendMessageToConversationAsync(string conversation_subject, ConversationQuestionAnswer body, CancellationToken cancellationToken)
            => SendAsync<Conversation>(HttpMethod.Post, "/AppendMessageToConversation?conversation_subject=" + ConvertToString(conversation_subject), body, 201, cancellationToken);

        public Task<Enrollment> StartCourseAsync(string enrollmentid) => StartCourseAsync(enrollmentid, CancellationToken.None);

        public Task<Enrollment> StartCourseAsync(string enrollmentid, CancellationToken cancellationToken)
            => SendAsync<Enrollment>(HttpMethod.Post, "/StartCourse/" + ConvertToString(enrollmentid), null, 200, cancellationToken);

        public Task<Enrollment> CompleteCourseOfflineAsync(CompleteCourseOfflineRequest body) => CompleteCourseOfflineAsync(body, CancellationToken.None);

        public Task<Enrollment> CompleteCourseOfflineAsync(CompleteCourseOfflineRequest body, CancellationToken cancellationToken)
            => SendAsync<Enrollment>(HttpMethod.Post, "/CompleteCourseOffline", body, 200, cancellationToken);

        public Task<ObservableCollection<Enrollment>> GetEnrollmentsTakenAsync(EnrollmentStateEnum? enrollmentFilter) => GetEnrollmentsTakenAsync(enrollmentFilter, CancellationToken.None);

        public Task<ObservableCollection<Enrollment>> GetEnrollmentsTakenAsync(EnrollmentStateEnum? enrollmentFilter, CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<Enrollment>>(HttpMethod.Get, "/GetEnrollmentsTaken?enrollmentFilter=" + ConvertToString(enrollmentFilter), null, 200, cancellationToken);

        public Task<ObservableCollection<Course>> GetCoursesAsync() => GetCoursesAsync(CancellationToken.None);

        public Task<ObservableCollection<Course>> GetCoursesAsync(CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<Course>>(HttpMethod.Get, "/GetCourses", null, 200, cancellationToken);

        public Task<Enrollment> GetEnrollmentByIdAsync(string enrollmentid) => GetEnrollmentByIdAsync(enrollmentid, CancellationToken.None);

        public Task<Enrollment> GetEnrollmentByIdAsync(string enrollmentid, CancellationToken cancellationToken)
            => SendAsync<Enrollment>(HttpMethod.Get, "/GetEnrollmentById/" + ConvertToString(enrollmentid), null, 200, cancellationToken);

        public Task<ObservableCollection<Enrollment>> FindEnrollmentsAsync(FindEnrollmentRequest body) => FindEnrollmentsAsync(body, CancellationToken.None);

        public Task<ObservableCollection<Enrollment>> FindEnrollmentsAsync(FindEnrollmentRequest body, CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<Enrollment>>(HttpMethod.Post, "/FindEnrollments", body, 200, cancellationToken);

        public Task<ObservableCollection<Course>> FindCoursesAsync(FindCourseRequest body) => FindCoursesAsync(body, CancellationToken.None);

        public Task<ObservableCollection<Course>> FindCoursesAsync(FindCourseRequest body, CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<Course>>(HttpMethod.Post, "/FindCourses", body, 200, cancellationToken);

        public Task<ObservableCollection<CourseValue>> GetCourseValuesAsync(ContentTypeEnum? valueType, string courseid) => GetCourseValuesAsync(valueType, courseid, CancellationToken.None);

        public Task<ObservableCollection<CourseValue>> GetCourseValuesAsync(ContentTypeEnum? valueType, string courseid, CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<CourseValue>>(HttpMethod.Get, "/GetCourseValues/" + ConvertToString(courseid) + "?valueType=" + ConvertToString(valueType), null, 200, cancellationToken);

        public Task<ObservableCollection<Asset>> GetAssetsAsync() => GetAssetsAsync(CancellationToken.None);

        public Task<ObservableCollection<Asset>> GetAssetsAsync(CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<Asset>>(HttpMethod.Get, "/GetAssets", null, 200, cancellationToken);

        public Task<JobFunction> GetJobFunctionByIdAsync(string jobfunctionid) => GetJobFunctionByIdAsync(jobfunctionid, CancellationToken.None);

        public Task<JobFunction> GetJobFunctionByIdAsync(string jobfunctionid, CancellationToken cancellationToken)
            => SendAsync<JobFunction>(HttpMethod.Get, "/GetJobFunctionById/" + ConvertToString(jobfunctionid), null, 200, cancellationToken);

        public Task<ObservableCollection<JobFunction>> GetJobFunctionsAsync() => GetJobFunctionsAsync(CancellationToken.None);

        public Task<ObservableCollection<JobFunction>> GetJobFunctionsAsync(CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<JobFunction>>(HttpMethod.Get, "/GetJobFunctions", null, 200, cancellationToken);

        public Task<FileResponse> FileDownloadAsync(FileRetrievalContext body)
        {
            throw new System.NotImplementedException();
        }

        public Task<FileResponse> FileDownloadAsync(FileRetrievalContext body, CancellationToken cancellationToken)
        {
            throw new System.NotImplementedException();
        }
    }
}
