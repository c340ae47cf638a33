using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Cache.Implementations;
using Common.Configuration;
using Common.Error.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SQLite;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using TrainingSystem.Domain.Configuration;
using TrainingSystem.Domain.Configuration.DIConfigs;
using TrainingSystem.Domain.Models;
using TrainingSystem.Domain.Services.Training;
using TrainingSystem.Domain.Services.Training.Repository.Implementations;
using TrainingSystem.Domain.Services.Training.Repository.Implementations.Interfaces;
using TrainingSystem.Domain.Services.Training.Repository.Interfaces;
using TrainingSystem.Domain.Services.User;
using TrainingSystem.Domain.Services.User.Repository.Implementations;
using TrainingSystem.Domain.Services.User.Repository.Interfaces;
using Xunit;

namespace MilaTor.Tests
{
    [Collection("server")]
    public class DomainTests
    {
        readonly ServerFixture _fixture;
        public DomainTests(ServerFixture fixture) { _fixture = fixture; }

        [Fact]
        public void AuthUser_attributes_and_claims_survive_the_json_cache()
        {
            var user = new AuthUser
            {
                Id = "SiteId:6|StudentId:6001",
                Claims = new List<AuthClaim> { new AuthClaim { Name = "siteid", Value = "6" }, new AuthClaim { Name = "UserTypeClaim", Value = "AdminTrainingUser" } }
            };
            user.AddOrReplaceAttributeValue(UserAttributeEnum.Email, "old@example.com");
            user.AddOrReplaceAttributeValue(UserAttributeEnum.Email, "bob@example.com");
            user.AddOrReplaceAttributeValue(UserAttributeEnum.CellPhoneNumber, "");

            var copy = JsonConvert.DeserializeObject<AuthUser>(JsonConvert.SerializeObject(user));

            Assert.Equal("bob@example.com", copy.AttributeValue(UserAttributeEnum.Email));
            Assert.False(copy.HasAttribute(UserAttributeEnum.CellPhoneNumber));
            Assert.Null(copy.AttributeValue(UserAttributeEnum.HomePhoneNumber));
            Assert.Equal(6, copy.GetClaimSiteId());
            Assert.True(copy.IsAdminTrainer);
            Assert.Equal(0, new AuthUser().GetClaimSiteId());
        }

        [Fact]
        public void Services_refuse_a_missing_user_and_pick_the_pass_through_repositories()
        {
            Assert.Throws<ValidationException>(() => new UserService(""));
            var service = new TrainingService("SiteId:1|StudentId:1001");
            var mobile = ConfigurationConstants.DI.GetRequiredService<IMultiTrainingRepositoryWithSelector>();
            Assert.True(service.UseRepository(Datasource(TrainingServiceConstants.RepositoryDatasourceEnum.Mobile)));
            Assert.True(service.UseRepository(Datasource(TrainingServiceConstants.RepositoryDatasourceEnum.NotApplicable)));
            Assert.False(service.UseRepository(Datasource(TrainingServiceConstants.RepositoryDatasourceEnum.LegacyDB), new AuthUser { Claims = new List<AuthClaim> { new AuthClaim { Name = "UserTypeClaim", Value = "AdminTrainingUser" } } }));
        }

        [Fact]
        public async Task Training_service_hands_back_a_local_file_still_open()
        {
            var path = Path.Combine(_fixture.DataDirectory, "guide.txt");
            File.WriteAllText(path, "guide");
            var file = await new TrainingService("SiteId:1|StudentId:1001").GetFileAsync(new FileRetrievalContext { LocationUri = new Uri(path).ToString(), MimeType = "text/plain" });
            using (var reader = new StreamReader(file.Return.FileStream)) Assert.Equal("guide", reader.ReadToEnd());
        }

        [Fact]
        public async Task Signed_in_user_gets_own_user_courses_and_enrollments_and_a_wrong_password_fails()
        {
            var tokens = ConfigurationConstants.DI.GetRequiredService<ITokenBuilder>();
            tokens.CurrentUsername = "alice";
            tokens.CurrentPassword = "wrong";
            var refused = await Assert.ThrowsAsync<OperationException>(() => tokens.SetOrGetTokenAsync());
            Assert.Contains("unauthorized", refused.Message);

            tokens.CurrentPassword = "Northwind1!";
            await tokens.SetOrGetTokenAsync();
            await tokens.CurrentUserDetailsAsync();
            try
            {
                var user = await new UserService { CurrentUserId = tokens.CurrentUserId }.GetCurrentUserAsync();
                Assert.True(user.Successful);
                Assert.Equal("alice", user.Return.UserName);

                var training = new TrainingService(user.Return.Id);
                var courses = await training.GetAvailableCoursesAsync();
                var enrollments = await training.GetCurrentUsersEnrollmentsAsync(EnrollmentStateEnum.COMPLETED);
                Assert.True(courses.Successful && enrollments.Successful);
                Assert.Contains(courses.Return, c => c.Id == "C101");
                Assert.Equal(new[] { "E1001", "E1002", "E1003" }, enrollments.Return.Select(e => e.Id).OrderBy(id => id));
                Assert.All(enrollments.Return, e => Assert.Equal("SiteId:1|StudentId:1001", e.StudentId));
            }
            finally
            {
                await tokens.RevokeTokenAsync();
            }
        }

        [Fact]
        public async Task Mobile_repository_answers_a_not_found_from_its_sqlite_cache_but_not_a_transport_failure()
        {
            var database = new SQLiteConnection(Path.Combine(_fixture.DataDirectory, "cache-test.sqlite"));
            var cache = new SqlLiteCache(database, new object(), 60);
            Exception failure = null;
            var passThru = Answering.Create<ITrainingRepository>((method, args) => failure != null ? Task.FromException<IEnumerable<Course>>(failure)
                : Task.FromResult<IEnumerable<Course>>(new[] { new Course { Id = "C101", Name = "Safety" } }));
            var repository = new MobileTrainingRepository(cache, passThru);
            var user = new AuthUser { Id = "SiteId:1|StudentId:1001" };

            await repository.GetAvailableCoursesAsync(user);
            Assert.DoesNotContain("Safety", database.Table<LocalCache>().First().Entry);

            failure = new NotFoundException("nothing");
            Assert.Equal("Safety", (await repository.GetAvailableCoursesAsync(user)).Single().Name);
            await Assert.ThrowsAsync<NotFoundException>(() => repository.GetAvailableCoursesAsync(new AuthUser { Id = "other" }));

            failure = new HttpRequestException("server down");
            await Assert.ThrowsAsync<OperationException>(() => repository.GetAvailableCoursesAsync(user));
            database.Close();
        }

        [Fact]
        public async Task Mobile_user_repository_falls_back_only_to_the_same_users_cache_and_never_for_old_credentials()
        {
            var database = new SQLiteConnection(Path.Combine(_fixture.DataDirectory, "user-cache-test.sqlite"));
            Exception failure = null;
            var remote = Answering.Create<IUserRepository>((method, args) => failure != null ? throw failure
                : method.Name == "GetCurrentUser" ? new AuthUser { Id = (string)args[0] } : Task.FromResult(new AuthUser { Id = (string)args[0] }));
            var repository = new MobileUserRepository(new SqlLiteCache(database, new object(), 60), remote);
            repository.GetCurrentUser("SiteId:1|StudentId:1001");
            await repository.GetUserByUserNameAndPasswordAsync("alice", "Northwind1!");

            failure = new NotFoundException("nothing");
            Assert.Equal("SiteId:1|StudentId:1001", repository.GetCurrentUser("SiteId:1|StudentId:1001").Id);
            Assert.Throws<NotFoundException>(() => repository.GetCurrentUser("SiteId:1|StudentId:1002"));
            // The remote no longer knows these credentials (the password was changed): no cached user.
            Assert.Null(await repository.GetUserByUserNameAndPasswordAsync("alice", "Northwind1!"));
            database.Close();
        }

        [Fact]
        public async Task Mobile_repository_answers_course_values_from_the_cache_only_for_the_same_site()
        {
            var database = new SQLiteConnection(Path.Combine(_fixture.DataDirectory, "values-cache-test.sqlite"));
            Exception failure = null;
            var remote = Answering.Create<ITrainingRepository>((method, args) => failure != null ? throw failure
                : Task.FromResult<IEnumerable<CourseValue>>(new[] { new CourseValue { CourseId = "C101", Key = "Description", Value = "Site 1" } }));
            var repository = new MobileTrainingRepository(new SqlLiteCache(database, new object(), 60), remote);
            await repository.GetCourseValuesAsync("C101", 1);

            failure = new NotFoundException("nothing");
            Assert.Equal("Site 1", (await repository.GetCourseValuesAsync("C101", 1)).Single().Value);
            await Assert.ThrowsAsync<NotFoundException>(() => repository.GetCourseValuesAsync("C101", 6));
            database.Close();
        }

        [Fact]
        public void Resolving_the_repositories_again_opens_no_further_cache_connection()
        {
            string file = Path.Combine(MobileDIConfig.SQLITE_DIRECTORY, TrainingKeyValues.MobileDBFileName);
            int Open() => Directory.GetFiles("/proc/self/fd").Count(fd => { try { return new FileInfo(fd).LinkTarget == file; } catch (IOException) { return false; } });
            var resolved = new List<object> { ConfigurationConstants.DI.GetService<IMultiTrainingRepositoryWithSelector>(), ConfigurationConstants.DI.GetService<IMultiUserRepositoryWithSelector>() };
            int open = Open();

            for (int i = 0; i < 5; i++)
            {
                resolved.Add(ConfigurationConstants.DI.GetService<IMultiTrainingRepositoryWithSelector>());
                resolved.Add(ConfigurationConstants.DI.GetService<IMultiUserRepositoryWithSelector>());
            }
            Assert.Equal(open, Open());
        }

        [Fact]
        public async Task User_repository_tells_a_known_user_id_from_an_unknown_one()
        {
            var tokens = ConfigurationConstants.DI.GetRequiredService<ITokenBuilder>();
            tokens.CurrentUsername = "alice";
            tokens.CurrentPassword = "Northwind1!";
            await tokens.SetOrGetTokenAsync();
            try
            {
                var repository = new WebAPIUserRepository();
                Assert.True(await repository.HasUserAsync("SiteId:1|StudentId:1001"));
                Assert.False(await repository.HasUserAsync("SiteId:1|StudentId:9999"));
            }
            finally
            {
                await tokens.RevokeTokenAsync();
            }
        }

        [Fact]
        public void Work_queue_keeps_an_item_the_server_refused_and_still_sends_the_ones_after_it()
        {
            var database = new SQLiteConnection(Path.Combine(_fixture.DataDirectory, "queue-test.sqlite"));
            database.CreateTable<QueueTable>();
            var queue = new MobileWorkQueue(database, new object());
            queue.PushWork(new StatusWorkItem { Status = HttpStatusCode.BadRequest });
            queue.PushWork(new StatusWorkItem { Status = HttpStatusCode.OK });

            Assert.Throws<OperationException>(() => queue.ProcessWork(CancellationToken.None));
            Assert.Equal(new[] { HttpStatusCode.BadRequest, HttpStatusCode.OK }, StatusWorkItem.Sent);
            Assert.Equal(HttpStatusCode.BadRequest, ((StatusWorkItem)database.Table<QueueTable>().Single().CreateWorkItem(true)).Status);
            database.Close();
        }

        /// <summary>A queued call that the server answers with Status.</summary>
        public class StatusWorkItem : IWorkItem
        {
            public static List<HttpStatusCode> Sent = new List<HttpStatusCode>();
            public HttpStatusCode Status { get; set; }
            public string Name => "Status " + Status;

            public Task<HttpResponseMessage> ExecuteAsync()
            {
                Sent.Add(Status);
                return Task.FromResult(new HttpResponseMessage(Status));
            }
        }

        /// <summary>A repository of type T that answers each call with what the test's function gives.</summary>
        public class Answering : DispatchProxy
        {
            Func<MethodInfo, object[], object> _answer;

            public static T Create<T>(Func<MethodInfo, object[], object> answer) where T : class
            {
                T repository = Create<T, Answering>();
                ((Answering)(object)repository)._answer = answer;
                return repository;
            }

            protected override object Invoke(MethodInfo method, object[] args) => _answer(method, args);
        }

        /// <summary>A pass-through training repository of the given datasource.</summary>
        static ITrainingRepository Datasource(TrainingServiceConstants.RepositoryDatasourceEnum datasource)
        {
            return Answering.Create<ITrainingRepository>((method, args) => method.Name == "get_RepositoryDatasource" ? datasource : null);
        }
    }
}
