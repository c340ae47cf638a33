using Microsoft.Extensions.Configuration;

namespace Common.Utility
{
    public static class EncryptedJsonConfigurationExtension
    {
        /// <summary>
        /// Adds a symmetrically encrypted settings file. This build reads no encrypted settings file:
        /// the builder is returned as it is.
        /// </summary>
        public static IConfigurationBuilder AddEncryptedJsonFileConfiguration(this IConfigurationBuilder builder, string path, bool optional)
        {
            return builder;
        }
    }
}
