/*
 * A SQLite-stored copy of one CourseData, flattened into table columns so course details,
 * enrollment identifiers, timing and download locations stay available on the device. It is built
 * either empty, when SQLite loads rows, or from a CourseData through the copying constructor.
 */
using MilaTor.Scripts;
using SQLite;
using System;

namespace MilaTor.Models
{
    public class LocalCourseData
    {
        /// <summary>
        /// This key is local and assigned by SQLite on insert. The copying constructor never sets
        /// it, so a new copy starts at zero.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PreviewImageUrl { get; set; }
        public string StartDate { get; set; }
        public string CompletionDate { get; set; }
        public string Score { get; set; }
        public string RequiredScore { get; set; }
        public DateTime Expiration { get; set; }
        public TimeSpan ExpiresIn { get; set; }
        public bool PreqsCompleted { get; set; }
        public bool IsActive { get; set; }
        public DateTime SortDateTime { get; set; }
        public string LaunchUrl { get; set; }
        public string CourseId { get; set; }
        public string CourseVersion { get; set; }
        public string EnrollmentVersion { get; set; }
        public DateTime CourseStartTime { get; set; }
        public DateTime CourseCompleteTime { get; set; }
        public TimeSpan TimeInCourse { get; set; }
        public string EnrollmentId { get; set; }
        public string DownloadZip { get; set; }
        public string ExtractedLocation { get; set; }
        /// <summary>
        /// sqlite-net creates row objects through a parameterless constructor, so this overload is
        /// needed for reads and must stay public.
        /// </summary>
        public LocalCourseData() { }
        /// <summary>
        /// Copies every field by assignment except Id and CourseCompleteTime. CourseCompleteTime
        /// therefore keeps DateTime's default value until it is set separately. A null argument
        /// throws NullReferenceException on the first read.
        /// </summary>
        public LocalCourseData(CourseData data)
        {
            this.Name = data.Name;
            this.Description = data.Description;
            this.PreviewImageUrl = data.PreviewImageUrl;
            this.StartDate = data.StartDate;
            this.CompletionDate = data.CompletionDate;
            this.Score = data.Score;
            this.RequiredScore = data.RequiredScore;
            this.Expiration = data.Expiration;
            this.ExpiresIn = data.ExpiresIn;
            this.PreqsCompleted = data.PreqsCompleted;
            this.IsActive = data.IsActive;
            this.SortDateTime = data.SortDateTime;
            this.LaunchUrl = data.LaunchUrl;
            this.CourseId = data.CourseId;
            this.CourseVersion = data.CourseVersion;
            this.EnrollmentVersion = data.EnrollmentVersion;
            this.CourseStartTime = data.CourseStartTime;
            this.TimeInCourse = data.TimeInCourse;
            this.EnrollmentId = data.EnrollmentId;
            this.DownloadZip = data.DownloadZip;
            this.ExtractedLocation = data.ExtractedLocation;
        }
    }
}
