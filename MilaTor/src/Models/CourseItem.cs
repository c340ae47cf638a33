/*
 * A course record stored as a SQLite table row. It holds engine package, registration and
 * configuration strings, the runtime XML and version, and whether and when the record was synced
 * to the server.
 */
using SQLite;
using System;

namespace MilaTor.Models
{
    public class CourseItem
    {
        /// <summary>
        /// SQLite assigns this local key on insert. It is separate from the string CourseId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string PackageName { get; set; }
        public string CourseId { get; set; }
        public string EnginePackageId { get; set; }
        public string EngineRegistrationId { get; set; }
        public string EngineConfiguration { get; set; }
        public string PlayerConfiguration { get; set; }
        public string RuntimeXml { get; set; }
        public bool SentToServer { get; set; }
        public DateTime SyncDate { get; set; }
        public int Instance { get; set; }
        public string Version { get; set; }
    }
}
