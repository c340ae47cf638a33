using System;
using System.Reflection;
using Microsoft.Extensions.Logging;
using static Common.Configuration.ConfigurationConstants;

namespace Common.Utility.Versioning
{
    public class VersionInfo
    {
        public VersionInfo(ConfigurationEnum configuration, string system, LogLevel logLevel)
        {
            var assembly = GetType().Assembly;
            VersionString = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? assembly.GetName().Version.ToString();
            CreateDateTime = string.IsNullOrEmpty(assembly.Location) ? DateTime.UtcNow : System.IO.File.GetLastWriteTimeUtc(assembly.Location);
        }

        public string VersionString { get; }
        public DateTime CreateDateTime { get; }
    }
}
