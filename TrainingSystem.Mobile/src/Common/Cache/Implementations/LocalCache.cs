/*
 * SQLite table row for one cache entry: the lookup key, the stored text, and the UTC time it was
 * added.
 */
using SQLite;
using System;

namespace Common.Cache.Implementations
{
    [Table("LocalCache")]
    public class LocalCache
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        public String Key { get; set; }

        public String Entry { get; set; }

        public DateTime UTCDateAdded { get; set; }
    }
}
