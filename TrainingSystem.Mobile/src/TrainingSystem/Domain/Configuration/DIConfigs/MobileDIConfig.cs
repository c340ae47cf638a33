/*
 * Registers the mobile app's services in the dependency-injection container. A singleton token
 * builder, transient HTTP and server clients built from URLs in TrainingKeyValues, a singleton
 * work queue, and user and training repositories are added; each repository pairs a SQLite cache
 * with a live web-API source. CreateConn opens the SQLite database file and creates the cache and
 * queue tables if they are missing. The work queue gets its own connection, while both
 * repositories share one connection that is opened lazily. SQLITE_DIRECTORY must be set before any
 * of these services is first resolved, or the database opens in the current directory.
 */
using Common.Cache;
using Common.Cache.Implementations;
using Common.Cache.Interfaces;
using Common.Configuration;
using Common.Configuration.Interfaces;
using Common.Configuration.KeyValueLoaders;
using Common.Error;
using Common.Notification.Implementations;
using Common.Notification.Interfaces;
using Common.Utility;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.IO;
using System.Net.Http;
using Microsoft.Extensions.Logging.Console;
using System.Security.Cryptography.X509Certificates;
using TrainingSystem.Domain.Client.AccountRecovery;
using TrainingSystem.Domain.Client.Train;
using TrainingSystem.Domain.Client.TokenConstruction.Implementations;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using TrainingSystem.Domain.Client.User;
using TrainingSystem.Domain.Services.Training.Repository.Implementations;
using TrainingSystem.Domain.Services.Training.Repository.Implementations.Interfaces;
using TrainingSystem.Domain.Services.Training.Repository.Interfaces;
using TrainingSystem.Domain.Services.User;
using TrainingSystem.Domain.Services.User.Repository.Implementations;
using TrainingSystem.Domain.Services.User.Repository.Interfaces;

namespace TrainingSystem.Domain.Configuration.DIConfigs
{
    /// <summary>
    /// MobileDIConfigurationSet uses this class for the dev and localdev configurations.
    /// </summary>
    public class MobileDIConfig : AbstractDIConfiguration
    {
        private static string _theSQLLiteDir;

        /// <summary>
        /// Static, so one value is shared by every instance; while it is null, CreateConn falls
        /// back to Environment.CurrentDirectory.
        /// </summary>
        public static string SQLITE_DIRECTORY { get { return _theSQLLiteDir; } set { _theSQLLiteDir = value; } }

        protected override void ConfigureDI(IServiceCollection serviceCollection)
        {
            // Registered as a singleton, so every resolve gets the same builder. The client name
            // and scope are the enum member names turned into strings by ToString.
            serviceCollection.AddSingleton<ITokenBuilder>((isp) =>
            {
                return new STSTokenBuilder(TrainingKeyValues.SecurityTokenServerUrl,
                        UserServiceConstants.ClientsEnum.training.ToString(),
                        UserServiceConstants.MOBILE_CLIENT_SECRET,
                        UserServiceConstants.CustomScopesEnum.training.ToString());
            });

            // Transient: each resolve builds a new HttpClientHandler and HttpClient pair.
            serviceCollection.AddTransient<HttpClient>((isp) =>
            {
                var handler = new HttpClientHandler();

                handler.ServerCertificateCustomValidationCallback += (HttpRequestMessage sender, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
                {
                    // Accepts the server certificate only when the policy check reports no errors,
                    // so a name mismatch, an untrusted chain or a missing certificate fails the
                    // request.
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                };

                return new HttpClient(handler);
            });

            serviceCollection.AddTransient<ITrainingServerClient>((isp) =>
            {
                // Plain concatenation with no separator, so the configured URL needs its own
                // trailing slash; a base ending in "/api/" gives "/api/Training".
                return new TrainingServerClient(TrainingKeyValues.TrainingServerUrl.ToString() + "Training");
            });

            serviceCollection.AddTransient<ITrainingScormCSClient>((isp) =>
            {
                return new TrainingScormClient(TrainingKeyValues.ScormEngineURL.ToString());
            });

            serviceCollection.AddSingleton<IWorkQueue>((isp) =>
            {
                // The queue opens its own connection through CreateConn, separate from the cache
                // connection below, so two connections point at the same database file.
                return new MobileWorkQueue(CreateConn(), true, true);
            });

            serviceCollection.AddTransient<IUserServerClient>((isp) =>
            {
                return new UserServerClient(TrainingKeyValues.TrainingServerUrl.ToString() + "User");
            });

            serviceCollection.AddTransient<IAccountRecoveryServerClient>((isp) =>
            {
                return new AccountRecoveryServerClient(TrainingKeyValues.SecurityTokenServerUrl.ToString() + "AccountRecovery");
            });

            // One cache connection, opened at the first resolve, serves every repository resolved
            // below; each cache locks on this configuration, so their uses of it never overlap.
            var cacheConn = new Lazy<SQLiteConnection>(CreateConn);

            // Each resolve builds a new SqlLiteCache, MobileUserRepository and
            // MultiUserRepository, but every cache sits on the one cacheConn; WebAPIUserRepository
            // is the live source behind the cache.
            serviceCollection.AddTransient<IMultiUserRepositoryWithSelector>((sp) =>
            {
                IUserRepository[] repos = {
                    new MobileUserRepository(new SqlLiteCache(cacheConn.Value, this, CacheConstants.DEFAULT_CACHE_TIMEOUT_IN_SECONDS, true), new WebAPIUserRepository())
                };

                return new MultiUserRepository(repos);
            });

            serviceCollection.AddTransient<IMultiTrainingRepositoryWithSelector>((sp) =>
            {
                // Same shape as the user registration: a new cache over the shared connection, in
                // front of WebAPIAndScormEngineTrainingRepository as the live source.
                ITrainingRepository[] repos = {
                    new MobileTrainingRepository(new SqlLiteCache(cacheConn.Value, this, CacheConstants.DEFAULT_CACHE_TIMEOUT_IN_SECONDS, true), new WebAPIAndScormEngineTrainingRepository())
                };

                return new MultiTrainingRepository(repos);
            });

            serviceCollection.AddTransient<INotificationHandler, MockNotificationHandler>();
        }

        protected override ILoggerFactory ConfigureLogging(IServiceCollection serviceCollection)
        {
            serviceCollection.AddLogging((builder) =>
            {
                builder
                .AddFilter("Microsoft", LogLevel.Warning)
                .AddFilter("System", LogLevel.Warning)
                .AddConsole();
            });

            // Builds a provider from the collection as it stands, only to pull out the logger
            // factory; the logging registrations stay in serviceCollection as well.
            return serviceCollection.BuildServiceProvider().GetService<ILoggerFactory>();
        }

        private SQLiteConnection CreateConn()
        {
            // Checks that MobileDBFileName is not null before any path is built from it.
            Validation.Ck(v =>
            {
                v.NullFatal("The mobile db file name must be specified in the configuration.", TrainingKeyValues.MobileDBFileName);
            });

            var useDir = SQLITE_DIRECTORY ?? Environment.CurrentDirectory;
            // With SQLITE_DIRECTORY null and a file name of "cache.db", the path becomes the
            // current directory joined with "cache.db".
            var dbPath = Path.Combine(useDir, TrainingKeyValues.MobileDBFileName);

            ConfigurationConstants.LOG.LogDebug("Attempting to open the cache DB: " + dbPath);

            // In sqlite-net the second argument stores DateTime values as ticks.
            var conn = new SQLiteConnection(dbPath, true);

            // sqlite-net's CreateTable only creates a table when it is missing, so reopening an
            // existing database keeps its rows.
            conn.CreateTable<LocalCache>();
            conn.CreateTable<QueueTable>();

            return conn;
        }

        /// <summary>
        /// Adds no feature-toggle services.
        /// </summary>
        protected override void ConfigureFeatureToggleDI(IServiceCollection serviceCollection)
        {
        }
    }
}
