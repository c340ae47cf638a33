/*
 * Keeps outgoing HTTP work in a SQLite table until it has been sent. PushWork serializes a work
 * item to JSON with its type name, optionally encrypts it and inserts a row; ProcessWork later
 * reads the rows oldest first, rebuilds each item, runs it through a retry policy and deletes the
 * row once the response has a success status. Table access takes the locking root passed in with
 * the shared connection, and a static lock lets one ProcessWork run at a time across all queues.
 * WebAPIAndScormEngineTrainingRepository pushes UpdateEnrollmentWorkItem entries instead of
 * sending offline completions directly.
 */
using Common.Configuration;
using Common.Error;
using Common.Error.Exceptions;
using Common.Utility;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TrainingSystem.Domain.Services.Training.Repository.Implementations.Interfaces;
using TrainingSystem.Domain.Models;
using static TrainingSystem.Domain.Services.Training.TrainingServiceConstants;
using static Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions;
using static Microsoft.Extensions.Logging.LoggerExtensions;
using Polly;

namespace TrainingSystem.Domain.Services.Training.Repository.Implementations
{
    public class MobileWorkQueue : IWorkQueue
    {
        /// <summary>
        /// Must match the setting used when the rows were written, because ProcessWork decrypts
        /// every row with it.
        /// </summary>
        bool _encryptedEntries;
        SQLiteConnection _connection;
        IAsyncPolicy<HttpResponseMessage> _queueEntryRetryPolicy;
        /// <summary>
        /// Static, so ProcessWork calls on different MobileWorkQueue instances also wait for each
        /// other.
        /// </summary>
        private static object theLock = new object();
        /// <summary>
        /// A lock statement lets its owning thread enter again, so this flag is what keeps a nested
        /// call on the same thread from starting a second pass.
        /// </summary>
        private bool _inProcess;
        /// <summary>
        /// Lock object supplied with the connection; every table access here takes it so it does
        /// not interleave with other users of that connection.
        /// </summary>
        private object _accessRoot;

        public MobileWorkQueue(SQLiteConnection connection, object connectionAccessLockingRoot, bool encryptedEntries = true)
        {
            _encryptedEntries = encryptedEntries;
            _connection = connection;
            _accessRoot = connectionAccessLockingRoot;
            // GetService returns null when no policy is registered, which selects the default
            // policy below.
            _queueEntryRetryPolicy = ConfigurationConstants.DI.GetService<IAsyncPolicy<HttpResponseMessage>>();

            if (_queueEntryRetryPolicy == null)
            {
                _queueEntryRetryPolicy = CreateDefaultPolicy();
            }
        }

        /// <summary>
        /// Retries on HttpRequestException or on a response whose status is in
        /// HTTP_STATUS_CODES_WORTH_RETRYING, waiting RETRY_MOBILE_REQUEST_IN_SECONDS before each
        /// retry; with NUMBER_OF_RETRIES_ON_MOBILE_REQUEST set to 3, a request is tried at most 4
        /// times.
        /// </summary>
        private IAsyncPolicy<HttpResponseMessage> CreateDefaultPolicy()
        {
            return Policy.Handle<HttpRequestException>()
                                        .OrResult<HttpResponseMessage>(r => HTTP_STATUS_CODES_WORTH_RETRYING.Contains(r.StatusCode))
                                        .WaitAndRetryAsync(NUMBER_OF_RETRIES_ON_MOBILE_REQUEST, retry => TimeSpan.FromSeconds(RETRY_MOBILE_REQUEST_IN_SECONDS));
        }

        /// <summary>
        /// Runs the whole queue once on the calling thread; the caller blocks until every item has
        /// been tried or a cancel stops the loop.
        /// </summary>
        public void ProcessWork(CancellationToken cancellationToken)
        {
            lock (theLock)
            {
                try
                {
                    if (!_inProcess)
                    {
                        _inProcess = true;

                        IEnumerable<QueueTable> items = GetWorkItems();
                        IWorkItem workItem = null;
                        IWorkItem failedItem = null;
                        System.Exception failure = null;

                        foreach (var qi in items)
                        {
                            // An empty entry, or JSON that is not an IWorkItem, gives null; that
                            // row is skipped and stays in the table.
                            workItem = qi.CreateWorkItem(_encryptedEntries);
                            if (workItem != null)
                            {
                                try
                                {
                                    // Blocks synchronously while holding the lock; cancelling ends
                                    // the wait, and the resulting exception is handled below. An
                                    // error status (not retried, or still there after the retries)
                                    // fails the item as well.
                                    Task<HttpResponseMessage> sending = _queueEntryRetryPolicy.ExecuteAsync(workItem.ExecuteAsync);
                                    sending.Wait(cancellationToken);
                                    sending.Result.EnsureSuccessStatusCode();
                                }
                                catch (System.Exception e)
                                {
                                    // For a work item HandleQueueEntryProcessAttempt always throws
                                    // an OperationException: a cancel leaves the loop at once. Any
                                    // other failure keeps the item for a later run, the items after
                                    // it are still sent, and the first failure is thrown after them.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        HandleQueueEntryProcessAttempt(workItem, e);
                                    }
                                    failedItem = failedItem ?? workItem;
                                    failure = failure ?? e;
                                    continue;
                                }

                                // An item is removed only after it has been sent with a success status.
                                Dequeue(qi);
                            }
                        }

                        if (failedItem != null)
                        {
                            HandleQueueEntryProcessAttempt(failedItem, failure);
                        }
                    }
                }
                finally
                {
                    // Cleared even when a failure is thrown, so the next call can process the
                    // queue again.
                    _inProcess = false;
                }
            }
        }

        /// <summary>
        /// With a work item the result is an OperationException naming it; without one, a
        /// BaseErrorException is rethrown as that type and any other exception as itself.
        /// </summary>
        private void HandleQueueEntryProcessAttempt(IWorkItem workItem, System.Exception e)
        {
            var be = e as BaseErrorException;

            if (workItem != null)
            {
                throw new Common.Error.Exceptions.OperationException($"Error processing work item: {workItem.Name}.");
            }
            else if (be != null)
            {
                throw be;
            }
            else
            {
                throw e;
            }
        }

        private IEnumerable<QueueTable> GetWorkItems()
        {
            lock (_accessRoot)
            {
                // Use OrderBy below to ensure we're sending stuff in the order requested
                return _connection.Table<QueueTable>().OrderBy(x => x.UTCDateAdded);
            }
        }
        /// <summary>
        /// The row's Id of 0 is replaced by SQLite's autoincrement on insert.
        /// </summary>
        private void Enqueue(QueueTable queueItem)
        {
            lock (_accessRoot)
            {
                _connection.Insert(queueItem);
            }
        }
        /// <summary>
        /// Delete returns the number of rows removed; 0 means the row is already gone, which raises
        /// an OperationException that ProcessWork does not catch.
        /// </summary>
        private void Dequeue(QueueTable queueItem)
        {
            lock (_accessRoot)
            {
                if (_connection.Table<QueueTable>().Delete(x => x.Id == queueItem.Id) == 0)
                {
                    throw new OperationException($"Could not deque queue table with Id: {queueItem.Id}.");
                }
            }
            LOG.LogDebug($"Dequeued queue table entry with Id: {queueItem.Id}.");
        }

        #region IWorkQueue
        /// <summary>
        /// Only stores the item; nothing is sent until ProcessWork runs.
        /// </summary>
        public void PushWork(IWorkItem work)
        {
            Enqueue(CreateQueueEntry(work));
        }

        /// <summary>
        /// TypeNameHandling.All writes the concrete type into the JSON, so CreateWorkItem, using
        /// the same settings, can rebuild an UpdateEnrollmentWorkItem rather than a plain object;
        /// null properties are left out.
        /// </summary>
        private QueueTable CreateQueueEntry(IWorkItem work)
        {
            return new QueueTable()
                            {
                                Id = 0,
                                Entry = ProcessEntryForAdd(JsonConvert.SerializeObject(work, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All, NullValueHandling = NullValueHandling.Ignore })),
                                UTCDateAdded = DateTime.UtcNow
                            };
        }
        /// <summary>
        /// Encrypts only when the queue was built with encryptedEntries true, the default, and the
        /// entry is non-empty; otherwise the JSON is stored as is.
        /// </summary>
        private string ProcessEntryForAdd(string entry)
        {
            string ret = entry;

            if (_encryptedEntries && !string.IsNullOrEmpty(entry))
            {
                ret = EncryptDecrypt.Encrypt(entry);
            }

            return ret;
        }
        #endregion
    }

    /// <summary>
    /// Row type for the Queue table; Id maps to column _id and is assigned by SQLite.
    /// </summary>
    [TableAttribute("Queue")]
    public class QueueTable
    {
        [PrimaryKeyAttribute, AutoIncrement, ColumnAttribute("_id")]
        public int Id { get; set; }

        /// <summary>
        /// Reverses CreateQueueEntry: decrypts when asked, then deserializes with the type names
        /// written at push time, and the as cast gives null for anything that is not an IWorkItem.
        /// </summary>
        public IWorkItem CreateWorkItem(bool entryEncrypted = false)
        {
            IWorkItem ret = null;

            if (!string.IsNullOrEmpty(this.Entry))
            {
                ret = JsonConvert.DeserializeObject(entryEncrypted ? EncryptDecrypt.Decrypt(this.Entry) : this.Entry, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All, NullValueHandling = NullValueHandling.Ignore }) as IWorkItem;
            }
            return ret;
        }

        public string Entry { get; set; }

        public DateTime UTCDateAdded { get; set; }
    }
    /// <summary>
    /// Json.NET writes public properties by default, so ToUpdate and Name go into the queue entry
    /// while the private client does not; the client is resolved from DI again whenever an instance
    /// is built, deserialization included.
    /// </summary>
    public class UpdateEnrollmentWorkItem : IWorkItem
    {
        Domain.Client.Train.ITrainingScormCSClient _scormClient = ConfigurationConstants.DI.GetService<Domain.Client.Train.ITrainingScormCSClient>();
        public UpdateEnrollmentWorkItem(CompleteCourseOfflineRequest toUpdate)
        {
            ToUpdate = toUpdate;
        }

        public CompleteCourseOfflineRequest ToUpdate { get; set; }

        public string Name { get { return "Update Enrollment"; } }

        /// <summary>
        /// Returns the SCORM client's response untouched; ProcessWork's retry policy and
        /// EnsureSuccessStatusCode decide whether it counts as sent, and SiteId is passed in its
        /// string form.
        /// </summary>
        public Task<HttpResponseMessage> ExecuteAsync()
        {
            return _scormClient.RecordResultsInScormAsync(ToUpdate.Enrollment.Id, ToUpdate.Enrollment.SiteId.ToString(), ToUpdate.ScormData);
        }
    }
    /// <summary>
    /// Training repository whose offline course completion is queued rather than sent at once;
    /// every other member comes from WebAPITrainingRepository.
    /// </summary>
    public class WebAPIAndScormEngineTrainingRepository : WebAPITrainingRepository
    {
        /// <summary>
        /// Both fields are resolved from DI as the object is created, before the constructor body
        /// checks them.
        /// </summary>
        Domain.Client.Train.ITrainingScormCSClient _scormCSClient = ConfigurationConstants.DI.GetService<Domain.Client.Train.ITrainingScormCSClient>();
        IWorkQueue _workQueue = ConfigurationConstants.DI.GetService<IWorkQueue>();

        public WebAPIAndScormEngineTrainingRepository() : base()
        {
            // Not going through DI
            // Deriving from abstract implementation so we'll not have runtime blowups
            Common.Error.Validation.Ck(v =>
            {
                v.Null($"The scorm client cannot be null. Did you configure it in DI?", _scormCSClient);
                v.Null("The work queue cannot be null. Did you configure it in DI?", _workQueue);
            });
        }

        public override Task<Enrollment> CompleteCourseOfflineAsync(CompleteCourseOfflineRequest toUpdate, AuthUser user)
        {
            //Added the work item to the queue as IScormClient does not support credential configuration
            _workQueue.PushWork(new UpdateEnrollmentWorkItem(toUpdate));
            // Callers always get a null Enrollment; the completion is only sent when the work
            // queue is processed.
            return Task.FromResult((Enrollment)null);
        }
    }
}
