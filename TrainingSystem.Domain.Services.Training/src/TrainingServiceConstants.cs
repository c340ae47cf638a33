/*
 * Holds shared settings for the training service: the data-source kinds a repository can report,
 * cache and retry timings, the HTTP statuses treated as worth retrying, a cutoff date for active
 * enrollments, and a logger built from the shared log factory.
 */
using System;
using Microsoft.Extensions.Logging;

using Common.Configuration;
using Common.Error;
using Common.Service;

namespace TrainingSystem.Domain.Services.Training
{
    /// <summary>
    /// Constants etc for the Training Service.
    /// </summary>
    public static class TrainingServiceConstants
    {
        private static ILogger theLog;

        public enum RepositoryDatasourceEnum
        {
            /// <summary>
            /// Zero is the enum's default value and is what the multi-repository wrapper reports.
            /// </summary>
            NotApplicable = 0,
            LegacyDB = 1,
            NewDB = 2,
            LiveData = 3,
            Mobile = 4
        }

        public const int DEFAULT_CACHE_TIMEOUT_IN_SECONDS = 10;

        public const double RETRY_MOBILE_REQUEST_IN_SECONDS = 30.0;
        public const int NUMBER_OF_RETRIES_ON_MOBILE_REQUEST = 3;
        /// <summary>
        /// Creates a new logger on every access while the factory is set; if the factory is null,
        /// returns the last logger created, or null if none ever was.
        /// </summary>
        public static ILogger LOG
        {
            get
            {
                if (ConfigurationConstants.LOG_FACTORY != null)
                {
                    theLog = ConfigurationConstants.LOG_FACTORY
                      .CreateLogger("TrainingService.Domain.Services.Training");
                }
                return theLog;
            }
        }

        /// <summary>
        /// Computed once, eighteen months before the day the class initializes, so it does not move
        /// forward in a long-running process.
        /// </summary>
        public static readonly DateTime ACTIVE_ENROLLMENTS_DATE = DateTime.Today.AddMonths(-18);


        /// <summary>
        /// Lists the request timeout and server or gateway errors; no other client error status is
        /// included.
        /// </summary>
        public static System.Net.HttpStatusCode[] HTTP_STATUS_CODES_WORTH_RETRYING =
                new System.Net.HttpStatusCode[]{
                                System.Net.HttpStatusCode.RequestTimeout,
                                System.Net.HttpStatusCode.InternalServerError,
                                System.Net.HttpStatusCode.BadGateway,
                                System.Net.HttpStatusCode.ServiceUnavailable,
                                System.Net.HttpStatusCode.GatewayTimeout
                };
    }
}
