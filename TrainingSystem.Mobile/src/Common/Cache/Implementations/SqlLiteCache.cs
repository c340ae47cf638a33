/*
 * Caches objects in a SQLite table of LocalCache rows, keyed by string and stored as JSON text,
 * which is encrypted when the encryptedEntries flag is set. An entry expires a set number of
 * seconds after it is added. Every table access runs inside a lock on a caller-supplied object, so
 * other code using the same connection should lock on that same object. Adding an entry replaces
 * any row with the same key. Reading an expired entry deletes it and returns null, while
 * HasCacheEntry only reports it as absent.
 */
using System;
using System.Linq;
using Common.Cache.Interfaces;
using SQLite;
using Newtonsoft.Json;
using Common.Utility;
using Common.Error;

namespace Common.Cache.Implementations
{
    public class SqlLiteCache : ICache
    {
        private SQLiteConnection _dB;
        /// <summary>
        /// Entry lifetime counted from UTCDateAdded; ValidateArgs requires it to be greater than 0.
        /// </summary>
        private int _cacheEntryExpInSeconds;
        private bool _encryptedEntries;
        private Object _accessRoot;

        public SqlLiteCache(SQLiteConnection sqlLiteConn, Object connectionAccessLockingRoot, int cacheEntryExpirationInSeconds = 10, bool encryptedEntries = true)
        {
            _dB = sqlLiteConn;
            _accessRoot = connectionAccessLockingRoot;
            _cacheEntryExpInSeconds = cacheEntryExpirationInSeconds;
            _encryptedEntries = encryptedEntries;

            // Validation runs before Init because Init uses the connection.
            ValidateArgs();

            Init();
        }

        public void CreateCacheEntry(string cacheKey, Object entry)
        {
            Validation.Ck(v =>
            {
                v.NullOrEmpty("Cache key cannot be null or empty.", cacheKey);
                v.Null("Object to cache cannot be null.", entry);
            });

            lock (_accessRoot)
            {
                // Only the first row with this key is looked at; deleting it before the insert
                // keeps one row per key.
                LocalCache cacheResult = _dB.Table<LocalCache>().Where(x => x.Key == cacheKey).FirstOrDefault();

                if (cacheResult != null)
                {
                    _dB.Delete<LocalCache>(cacheResult.Id);
                }

                _dB.Insert(CreateRecordForAdd(cacheKey, entry));
            }
        }

        public bool HasCacheEntry(string cacheKey)
        {
            lock (_accessRoot)
            {
                LocalCache cacheResult = _dB.Table<LocalCache>().Where(x => x.Key == cacheKey).FirstOrDefault();

                // An expired row counts as missing here but stays in the table until GetCacheEntry
                // reads it.
                return ((cacheResult != null) && CacheEntryNotExpired(cacheResult));
            }
        }

        public TRet GetCacheEntry<TRet>(string cacheKey) where TRet : class
        {
            Validation.Ck(v =>
            {
                v.NullOrEmpty("Cache key cannot be null or empty.", cacheKey);
            });

            TRet result = null;

            lock (_accessRoot)
            {
                LocalCache cacheEntry = _dB.Table<LocalCache>().Where(x => x.Key == cacheKey).FirstOrDefault();

                if (cacheEntry != null)
                {
                    if (CacheEntryNotExpired(cacheEntry))
                    {
                        // Reverses CreateRecordForAdd: the text is decrypted if needed, then
                        // deserialized from JSON.
                        result = JsonConvert.DeserializeObject<TRet>(ProcessEntryFromGet(cacheEntry.Entry));
                    }
                    else
                    {
                        // Expired rows are removed only when they are read, and the caller gets
                        // null.
                        _dB.Delete<LocalCache>(cacheEntry.Id);
                    }
                }
            }

            return result;
        }

        private String ProcessEntryFromGet(String entry)
        {
            String result = entry;

            if (_encryptedEntries && !String.IsNullOrEmpty(entry))
            {
                result = EncryptDecrypt.Decrypt(entry);
            }

            return result;
        }

        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.Null("DB connection cannot be null.", _dB);
                v.True("Cache expiration must be greater than 0.", _cacheEntryExpInSeconds > 0);
            });
        }

        private LocalCache CreateRecordForAdd(string key, Object entry)
        {
            // Id stays 0 so that the AutoIncrement column assigns the key on insert.
            return new LocalCache() { Id = 0,
                                      Key = key, 
                                      Entry = ProcessEntryForAdd(JsonConvert.SerializeObject(entry)), 
                                      UTCDateAdded = DateTime.UtcNow};
        }

        private String ProcessEntryForAdd(String entry)
        {
            String result = entry;

            // Null or empty text is stored unchanged, and ProcessEntryFromGet skips it in the same
            // way.
            if (_encryptedEntries && !String.IsNullOrEmpty(entry))
            {
                result = EncryptDecrypt.Encrypt(entry);
            }

            return result;
        }

        private bool CacheEntryNotExpired(LocalCache cacheEntry)
        {
            // With a 10-second lifetime, an entry added at time T is still valid at T+10s and is
            // expired just after that.
            return cacheEntry != null &&
                   cacheEntry.UTCDateAdded.AddSeconds(_cacheEntryExpInSeconds) >= DateTime.UtcNow;
        }

        private void Init()
        {
            lock(_accessRoot)
            {
                // Sets up the LocalCache table so that later Table, Insert and Delete calls have a
                // table to use.
                _dB.CreateTable<LocalCache>();
            }
        }
    }
}
