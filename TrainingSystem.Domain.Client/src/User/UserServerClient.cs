// Routes are {BaseUrl}/{Action}, id parameters in the path, other values in the query.

using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TrainingSystem.Domain.Models;

namespace TrainingSystem.Domain.Client.User
{
    /// <summary>
    /// The user web service client. Each request carries the user's (password flow) token; the server
    /// answers for the user the token belongs to.
    /// </summary>
    public partial class UserServerClient : BaseClient, IUserServerClient
    {
        public UserServerClient(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        private Task<TResult> SendAsync<TResult>(HttpMethod method, string path, object body, int expectedStatus, CancellationToken cancellationToken)
            => SendAsync<TResult>(TokenBuilder.UpdateAndSetTokenAsync, method, path, body, expectedStatus, cancellationToken);

        public Task<Version> VersionAsync() => VersionAsync(CancellationToken.None);

        public Task<Version> VersionAsync(CancellationToken cancellationToken)
            => SendAsync<Version>(HttpMethod.Get, "/Version", null, 200, cancellationToken);

        public Task SetUsernameAsync(string username) => SetUsernameAsync(username, CancellationToken.None);

        public Task SetUsernameAsync(string username, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Post, "/SetUsername?username=" + ConvertToString(username), null, 200, cancellationToken);

        public Task SetPasswordAsync(ChangePasswordRequest body) => SetPasswordAsync(body, CancellationToken.None);

        public Task SetPasswordAsync(ChangePasswordRequest body, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Post, "/SetPassword", body, 200, cancellationToken);

        public Task<AuthUser> CurrentuserAsync() => CurrentuserAsync(CancellationToken.None);

        public Task<AuthUser> CurrentuserAsync(CancellationToken cancellationToken)
            => SendAsync<AuthUser>(HttpMethod.Get, "/Currentuser", null, 200, cancellationToken);

        public Task HasUserAsync(string userid) => HasUserAsync(userid, CancellationToken.None);

        public Task HasUserAsync(string userid, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Get, "/HasUser/" + ConvertToString(userid), null, 200, cancellationToken);

        public Task<Group> GroupAsync() => GroupAsync(CancellationToken.None);

        public Task<Group> GroupAsync(CancellationToken cancellationToken)
            => SendAsync<Group>(HttpMethod.Get, "/Group", null, 200, cancellationToken);

        public Task<ObservableCollection<AuthUser>> FindAsync(FindUserRequest body) => FindAsync(body, CancellationToken.None);

        public Task<ObservableCollection<AuthUser>> FindAsync(FindUserRequest body, CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<AuthUser>>(HttpMethod.Post, "/Find", body, 200, cancellationToken);

        public Task UpdateAsync(AuthUser body) => UpdateAsync(body, CancellationToken.None);

        public Task UpdateAsync(AuthUser body, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Put, "/Update", body, 200, cancellationToken);

        public Task<Group> Group2Async(string groupid) => Group2Async(groupid, CancellationToken.None);

        public Task<Group> Group2Async(string groupid, CancellationToken cancellationToken)
            => SendAsync<Group>(HttpMethod.Get, "/Group/" + ConvertToString(groupid), null, 200, cancellationToken);

        public Task<ObservableCollection<GroupResource>> GroupResourcesAsync(string groupid) => GroupResourcesAsync(groupid, CancellationToken.None);

        public Task<ObservableCollection<GroupResource>> GroupResourcesAsync(string groupid, CancellationToken cancellationToken)
            => SendAsync<ObservableCollection<GroupResource>>(HttpMethod.Get, "/GroupResources/" + ConvertToString(groupid), null, 200, cancellationToken);
    }
}
