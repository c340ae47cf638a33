/*
 * Decrypts an RSA-wrapped JSON string with AsymmetricEncryptDecrypt.Decrypt when Load is called,
 * and flattens every leaf value into Data under colon-separated keys. The optional flag decides
 * two things: whether a missing key or ciphertext is checked in the constructor, and whether empty
 * decrypted text throws in Load or just yields no settings.
 */
using Common.Error;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections;

namespace Common.Utility
{
    internal class AsymmetricEncryptedConfigProvider : ConfigurationProvider
    {

        private string _encryptedJson;
        private string _privateKey;
        private bool _optional;

        internal AsymmetricEncryptedConfigProvider(string encryptedJson, string privateKey, bool optional = false)
        {
            _encryptedJson = encryptedJson;
            _privateKey = privateKey;
            _optional = optional;

            if (!optional)
            {
                Validation.Ck(v =>
                {
                    v.NullOrEmpty("The private key cannot be null or empty.", _privateKey);
                    v.NullOrEmpty("The encrypted json cannot be null or empty.", _encryptedJson);
                });
            }
        }

        public override void Load()
        {
            // Replaces Data wholesale; the configuration builder calls Load when it builds its
            // providers.
            Data = DecryptConfiguration();
        }

        private IDictionary<string, string> DecryptConfiguration()
        {
            var json = string.Empty;
            // Keys are case-insensitive, so JSON names differing only by case collide and the Add
            // in AddToken throws.
            var kvps = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(this._encryptedJson) && !string.IsNullOrEmpty(this._privateKey)
                && this._privateKey != "{_PRIVATE_KEY_}")
            {
                json = AsymmetricEncryptDecrypt.Decrypt(this._encryptedJson, this._privateKey);
            }

            if (!this._optional && string.IsNullOrEmpty(json))
            {
                throw new Error.Exceptions.OperationException("The configuration cannot be null because it is not optional.");
            }

            if(!string.IsNullOrEmpty(json))
            {
                var keyValues = JObject.Parse(json);

                foreach (var child in keyValues.Children())
                {
                    AddToken(kvps, child);
                }
            }
            
            return kvps;
        }

        private void AddToken(Dictionary<string, string> kvs, JToken token)
        {
            if (!token.HasValues)
            {
               // Leaves are tokens without children, and each one's JSON path becomes its key. For
               // example, Db.Hosts[1] becomes Db:Hosts:1, matching how configuration addresses
               // sections and array items.
               kvs.Add(token.Path.Replace(".", ":").Replace("[", ":").Replace("]", ""), token.ToObject<string>());
            }
            else
            {
                foreach (var t in token.Children())
                {
                    AddToken(kvs, t);
                }
            }
        }
    }
}
