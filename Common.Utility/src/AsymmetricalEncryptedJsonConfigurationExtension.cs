using Common.Error;
using Microsoft.Extensions.Configuration;

namespace Common.Utility
{
    /// <summary>
    /// The IConfigurationBuilder extensions.
    /// </summary>
    public static class AsymmetricalEncryptedJsonConfigurationExtension
    {
        /// <summary>
        /// Adds multiple asymmetrically encrypted json setting files configuration.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="directory">The directory.</param>
        /// <param name="privateKey">The private key.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="optional">set to true to make optional; defaults to false.</param>
        /// <returns>The configuration builder.</returns>
        public static IConfigurationBuilder AddMultipleAsymmetricallyEncryptedJsonFilesConfiguration(
            this IConfigurationBuilder builder, System.IO.DirectoryInfo directory, string privateKey,
            string searchPattern = "*.ENC",  bool optional = false)
        {
            Validation.Ck(v =>
            {
                v.NullOrEmpty("The private key is required in order to encrypt.", privateKey);
            });

            var b = builder;

            foreach(var file in directory.GetFiles(searchPattern))
            {
                b.AddAsymmetricallyEncryptedJsonFileConfiguration(file.FullName, privateKey, optional);
            }
            
            return b;
        }
        /// <summary>
        /// Adds the asymmetrically encrypted json file configuration.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="encryptedFileName">Name of the encrypted file.</param>
        /// <param name="privateKey">The private key.</param>
        /// <param name="optional">set to true to make optional; defaults to false.</param>
        /// <returns>The configuration builder.</returns>
        public static IConfigurationBuilder AddAsymmetricallyEncryptedJsonFileConfiguration(this
            IConfigurationBuilder builder, string encryptedFileName, string privateKey, bool optional = false)
        {
            var b = builder;
            if(!optional || System.IO.File.Exists(encryptedFileName))
            {
                b.AddAsymmetricallyEncryptedJsonConfiguration(System.IO.File.ReadAllText(encryptedFileName), privateKey, optional);
            }
            return b;
        }

        /// <summary>
        /// Adds the asymmetrically encrypted json configuration.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="encryptedJson">The encrypted json.</param>
        /// <param name="privateKey">The private key.</param>
        /// <param name="optional">set to true to make optional; defaults to false.</param>
        /// <returns>The configuration builder.</returns>
        public static IConfigurationBuilder AddAsymmetricallyEncryptedJsonConfiguration(this 
            IConfigurationBuilder builder, string encryptedJson, string privateKey, bool optional = false)
        {
            return builder.Add(new AsymmetricEncryptedJsonConfigurationSource(encryptedJson, privateKey, optional));
        }  
    }
}
