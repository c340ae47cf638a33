/*
 * Stores one Enrollment as a flat SQLite row. Scalar fields are copied directly, and dates,
 * prerequisite state, completion time and launch URL are pulled out of the enrollment's key/value
 * EnrollmentValues list by key name.
 */
using SQLite;
using System;
using System.Linq;
using TrainingSystem.Domain.Models;

namespace MilaTor.Models
{
    public class LocalEnrollment
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string EnrollmentId { get; set; }
        public string CourseId { get; set; }
        public string Score { get; set; }
        public int SiteId { get; set; }
        public string StudentId { get; set; }
        public int? ThresholdScore { get; set; }
        public string StartDate { get; set; }
        public string Expiration { get; set; }
        public string TotalCourseTime { get; set; }
        public string Version { get; set; }
        public bool PrereqsSatisfied { get; set; }
        public string CompletedUTC { get; set; }
        public string LaunchUrl { get; set; }

        public LocalEnrollment() { }
        /// <summary>
        /// Each lookup takes the first entry with the given key and reads its Value directly. The
        /// keys EnrolledUTC, ExpirationUTC, PrereqsSatisfied and ScormPlayer are read with no
        /// presence check, unlike CompletedUTC below.
        /// </summary>
        public LocalEnrollment(Enrollment enrollment)
        {
            this.EnrollmentId = enrollment.Id;
            this.CourseId = enrollment.CourseId;
            this.Score = enrollment.Score;
            this.SiteId = enrollment.SiteId;
            this.StudentId = enrollment.StudentId;
            this.ThresholdScore = enrollment.ThresholdScore;
            this.StartDate = enrollment.EnrollmentValues.Where(e => e.Key == "EnrolledUTC").FirstOrDefault().Value;
            this.Expiration = enrollment.EnrollmentValues.Where(e => e.Key == "ExpirationUTC").FirstOrDefault().Value;
            this.TotalCourseTime = enrollment.TotalCourseTime;
            this.Version = enrollment.Version;
            // Only the exact string "True" gives true. For example, "true" or "TRUE" gives false.
            this.PrereqsSatisfied = enrollment.EnrollmentValues.Where(e => e.Key == "PrereqsSatisfied").FirstOrDefault().Value == "True" ? true : false;
            // Contains succeeds when a CompletedUTC entry was found. When none exists, the
            // placeholder "--" is stored instead, so the column is never left unset.
            if(enrollment.EnrollmentValues.Contains(enrollment.EnrollmentValues.Where(e => e.Key == "CompletedUTC").FirstOrDefault()))
            { 
                this.CompletedUTC = enrollment.EnrollmentValues.Where(e => e.Key == "CompletedUTC").FirstOrDefault().Value.ToString();
            }
            else
            {
                this.CompletedUTC = "--";
            }
            // The launch URL is taken from the ScormPlayer entry.
            this.LaunchUrl = enrollment.EnrollmentValues.Where(e => e.Key == "ScormPlayer").FirstOrDefault().Value;
        }
    }
}
