/*
 * Holds one course entry: string fields shown to the user, plus DateTime and TimeSpan fields used
 * for timing and sorting. Besides the empty one, four constructors fill it from different sources.
 * These are explicit values, a Course giving only name and id, a LocalCourseData whose fields are
 * copied across, and an Enrollment. For an Enrollment, the keyed EnrollmentValues are searched by
 * key and parsed into dates, prerequisites, launch URL and package download context. A missing
 * start date, completion date or score becomes the placeholder "--".
 */
using MilaTor.Models;

using System;
using System.Collections.Generic;
using System.Linq;

using TrainingSystem.Domain.Models;

namespace MilaTor.Scripts
{
    public class CourseData
    {
        public CourseData(string name, string startDate, string compDate, string score, string requiredScore, DateTime expire, DateTime sortTime)
        {
            Name = name;
            StartDate = startDate;
            CompletionDate = compDate;
            Score = score;
            RequiredScore = requiredScore;
            Expiration = expire;
            SortDateTime = sortTime;
        }

        /// <summary>
        /// Only Name and CourseId are set; all other fields keep their defaults.
        /// </summary>
        public CourseData(Course course)
        {
            this.Name = course.Name;
            CourseId = course.Id;
        }

        /// <summary>
        /// Copies every field except CourseCompleteTime, CourseEnrollmentValues, isOfflineReady and
        /// CourseFileRetrievalContext; ExpiresIn is taken as stored, not recomputed against today.
        /// </summary>
        public CourseData(LocalCourseData data)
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

        public CourseData()
        {
            
        }

    public CourseData(Enrollment enrollment)
        {
            CourseId = enrollment.CourseId;
            EnrollmentId = enrollment.Id;
            EnrollmentVersion = enrollment.Version;
            Score = !string.IsNullOrEmpty(enrollment.Score) ? enrollment.Score : "--";
            // A ThresholdScore of -2 is shown as "0"; any other value is shown as its own number.
            RequiredScore = enrollment.ThresholdScore != -2 ? enrollment.ThresholdScore.ToString() : "0";

            CourseEnrollmentValues = enrollment.EnrollmentValues;
            // Finding the first StartedUTC entry and testing Contains on it serves as the check
            // that such an entry exists.
            if (enrollment.EnrollmentValues.Contains(enrollment.EnrollmentValues.Where(e => e.Key == "StartedUTC").FirstOrDefault()))
            {
                StartDate = enrollment.EnrollmentValues.Where(e => e.Key == "StartedUTC").FirstOrDefault().Value;
                // Keeps the text before the first space, so "D T" becomes "D"; a value with no
                // space makes IndexOf return -1 and Substring throw ArgumentOutOfRangeException.
                StartDate = StartDate.Substring(0, StartDate.IndexOf(" "));
                CourseStartTime = DateTime.Parse(StartDate);
                SortDateTime = DateTime.Parse(StartDate);
            }
            else
            {
                StartDate = "--";
                // When there is no start entry, the enrollment time stands in for the start time
                // and sort key, so an EnrolledUTC entry containing a space must exist.
                string enroll = enrollment.EnrollmentValues.Where(e => e.Key == "EnrolledUTC").FirstOrDefault().Value;
                enroll = enroll.Substring(0, enroll.IndexOf(" "));
                CourseStartTime = DateTime.Parse(enroll);
                SortDateTime = DateTime.Parse(enroll);
            }

            Expiration = DateTime.Parse(enrollment.EnrollmentValues.Where(e => e.Key == "ExpirationUTC").FirstOrDefault().Value);
            DateTime date = DateTime.Parse(enrollment.EnrollmentValues.Where(e => e.Key == "ExpirationUTC").FirstOrDefault().Value);
            DateTime today = DateTime.Now.Date;
            // Both sides are cut to midnight, so ExpiresIn is a whole number of days: an expiry
            // three days after today's local date gives 3 days, and a past expiry gives a negative
            // span.
            ExpiresIn = date.Date.Subtract(today);
            // A PrereqsSatisfied entry must exist; only the exact text "True" sets the flag,
            // "true" or any other text gives false, and an empty value leaves it false.
            if(!string.IsNullOrEmpty(enrollment.EnrollmentValues.Where(e => e.Key == "PrereqsSatisfied").FirstOrDefault().Value))
            {
                PreqsCompleted = enrollment.EnrollmentValues.Where(e => e.Key == "PrereqsSatisfied").FirstOrDefault().Value == "True" ? true : false;
            }
            // TotalCourseTime is a count of seconds, so "90" becomes 1 minute 30 seconds; an empty
            // value gives a zero span.
            TimeInCourse = string.IsNullOrEmpty(enrollment.TotalCourseTime) ? default : TimeSpan.FromSeconds(Convert.ToDouble(enrollment.TotalCourseTime));

            if (enrollment.EnrollmentValues.Contains(enrollment.EnrollmentValues.Where(e => e.Key == "CompletedUTC").FirstOrDefault()))
            {
                CompletionDate = enrollment.EnrollmentValues.Where(e => e.Key == "CompletedUTC").FirstOrDefault().Value.ToString();
                CompletionDate = CompletionDate.Substring(0, CompletionDate.IndexOf(" "));
                // Unlike CompletionDate, which keeps only the part before the first space, this
                // parses the full value including the time.
                CourseCompleteTime = DateTime.Parse(enrollment.EnrollmentValues.Where(e => e.Key == "CompletedUTC").FirstOrDefault().Value);
            }
            else
                CompletionDate = "--";

            LaunchUrl = enrollment.EnrollmentValues.Where(e => e.Key == "ScormPlayer").FirstOrDefault().Value;

            // The link and the retrieval context both come from the ScormPackage entry, which must
            // exist and carry a FileDownloadContext.
            string downloadLink = enrollment.EnrollmentValues.Where(e => e.Key == "ScormPackage").FirstOrDefault().FileDownloadContext.LocationUri;
            DownloadZip = downloadLink;

            CourseFileRetrievalContext = enrollment.EnrollmentValues.Where(e => e.Key == "ScormPackage").FirstOrDefault().FileDownloadContext;
            CourseFileRetrievalContext.LocationUri = downloadLink;
        }

        #region Public Properties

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

        public IEnumerable<EnrollmentValue> CourseEnrollmentValues { get; set; }

        /// <summary>
        /// Starts false, and no constructor sets it.
        /// </summary>
        public bool isOfflineReady { get; set; } = false;

        public string DownloadZip { get; set; }

        public string ExtractedLocation { get; set; }

        public FileRetrievalContext CourseFileRetrievalContext { get; set; }
        #endregion
    }
}
