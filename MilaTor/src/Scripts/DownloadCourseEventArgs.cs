/*
 * Carries a course download's outcome flags to event listeners as public fields.
 */
using System;

namespace MilaTor.Scripts
{
    public class DownloadCourseEventArgs : EventArgs
    {
        public bool DownloadFailed;
        public bool RequiresWifi;
        public bool ComplienceTablet;
        /// <summary>
        /// Every flag defaults to false, so callers pass only the flags that apply.
        /// </summary>
        public DownloadCourseEventArgs(bool _downloadFailed = false, bool _requiresWifi = false, bool _complienceTablet = false)
        {
            DownloadFailed = _downloadFailed;
            RequiresWifi = _requiresWifi;
            ComplienceTablet = _complienceTablet;
        }
    }
}
