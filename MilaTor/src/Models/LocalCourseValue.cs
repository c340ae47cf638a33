/*
 * Turns a set of key/value course attributes into one SQLite row per course. It keeps the preview
 * image URL and three readiness flags and ignores every other key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using TrainingSystem.Domain.Models;

namespace MilaTor.Models
{
    public class LocalCourseValue
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string CourseId { get; set; }

        public string PreviewImgUrl { get; set; }

        public bool IsMobileReady { get; set; }

        public bool IsOfflineMobileReady { get; set; }

        public bool IsRigPass { get; set; }

        public LocalCourseValue() { }
        /// <summary>
        /// CourseId comes from the first element only, so all values passed in are expected to
        /// belong to one course. Key names are matched case-sensitively, and a later entry with the
        /// same key overwrites an earlier one.
        /// </summary>
        public LocalCourseValue(IEnumerable<CourseValue> values)
        {
            CourseId = values.FirstOrDefault().CourseId;

            foreach (CourseValue val in values)
            {
                if (val.Key == "CoursePreviewImageUrl")
                {
                    PreviewImgUrl = val.Value;
                }
                if (val.Key == "IsMobileReady")
                { 
                    // The value is compared after lowercasing, so "True" and "TRUE" both set the
                    // flag. A value such as "yes" matches neither branch and leaves the flag
                    // unchanged, which is false unless an earlier entry set it. A null Value
                    // throws on ToLower.
                    if(val.Value.ToLower() == "true")
                    {
                        IsMobileReady = true;
                    }
                    if (val.Value.ToLower() == "false")
                    {
                        IsMobileReady = false;
                    }
                }
                if (val.Key == "IsOfflineMobileReady")
                {
                    if (val.Value.ToLower() == "true")
                    {
                        IsOfflineMobileReady = true;
                    }
                    if (val.Value.ToLower() == "false")
                    {
                        IsOfflineMobileReady = false;
                    }
                }
                if (val.Key == "IsRigPass")
                {
                    if (val.Value.ToLower() == "true")
                    {
                        IsRigPass = true;
                    }
                    if (val.Value.ToLower() == "false")
                    {
                        IsRigPass = false;
                    }
                }
            }
        }
    }
}
