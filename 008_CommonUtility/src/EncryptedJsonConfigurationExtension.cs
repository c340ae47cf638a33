using Common.Error.Exceptions;
using Microsoft.Extensions.Configuration;

namespace Common.Utility
{
    public static class EncryptedJsonConfigurationExtension
    {
        /// <summary>
        /// Adds a symmetrically encrypted settings file. A missing optional file is skipped; this build
        /// reads no encrypted settings file, so one that exists is refused.
        /// </summary>
        public static IConfigurationBuilder AddEncryptedJsonFileConfiguration(this IConfigurationBuilder builder, string path, bool optional)
        {
            if (System.IO.File.Exists(path) || !optional)
            {
                throw new OperationException("Encrypted settings files are not read by this build: " + path);
            }
            return builder;
        }
    }
}
