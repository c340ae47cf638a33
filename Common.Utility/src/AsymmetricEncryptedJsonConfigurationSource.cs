using Microsoft.Extensions.Configuration;
using Common.Error;

namespace Common.Utility
{
    /// <summary>
    /// Provides configuration settings via JSON file that's asymmmetrically encrypted.
    /// </summary>
    public class AsymmetricEncryptedJsonConfigurationSource : IConfigurationSource
    {
        private string _privateKey;
        private string _encryptedJson;
        private bool _optional;

        /// <summary>
        /// Constructs a configuration source that reads encrypted json configuration.
        /// </summary>
        /// <param name="encryptedJson">The encrypted json.</param>
        /// <param name="privateKey">The private RSA key for decryption.</param>
        /// <param name="optional">set to true to make optional; defaults to false.</param>
        public AsymmetricEncryptedJsonConfigurationSource(string encryptedJson, string privateKey, bool optional = false)
        {
            _privateKey = privateKey;
            _encryptedJson = encryptedJson;
            _optional = optional;

            // Only a required source is checked up front. An optional one may hold null or empty
            // values, which are passed to the provider unchanged.
            if(!optional)
            {
                ValidateArgs();
            }
        }

        /// <summary>
        /// Builds the AsymmetricEncryptedConfigProvider with passed private key &amp; json.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <returns>The configuration provider.</returns>
        public IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            // Each call returns a new provider built from the same stored values; the builder is
            // not used.
            return new AsymmetricEncryptedConfigProvider(_encryptedJson, _privateKey, _optional);
        }

        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.NullOrEmpty("Private key cannot be null or empty.", _privateKey);
                v.NullOrEmpty("Encrypted json cannot be null or empty.", _encryptedJson);
            });
        }
    }
}
