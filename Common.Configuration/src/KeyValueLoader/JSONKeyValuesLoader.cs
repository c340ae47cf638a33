using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using Common.Error.Exceptions;
using System.Collections.Generic;
using Common.Configuration.Interfaces;
using Common.Configuration.Model;
using Common.File.Service;

namespace Common.Configuration.KeyValueLoader
{
    /// <summary>
    /// A JSON file adapter for the IKeyValuesLoader. Use to load your configurations from a JSON format.
    /// </summary>
    /// <typeparam name="TKeyValues"></typeparam>
    public class JSONKeyValuesLoader<TKeyValues> : IKeyValuesLoader<TKeyValues> where TKeyValues : BaseKeyValues, new()
    {
        private Uri _uri;

        /// <summary>
        /// A JSON file loader.
        /// </summary>
        public JSONKeyValuesLoader(Uri uri)
        {
            this._uri = uri;
        }

        /// <summary>
        /// Loads the key values, will throw an exception if the file could not be opened.
        /// </summary>
        /// <param name="configuration">The configuration to load key values for.</param>
        /// <returns></returns>
        public TKeyValues LoadKeyValues(ConfigurationConstants.ConfigurationEnum configuration)
        {
            TKeyValues ret = null;
            // The provider is disposed after each call, so the file is reopened on every load.
            using (var provider = FileProviderFactory.Create(_uri))
            {
                var json = provider.OpenFileAsync();
                // This blocks the calling thread until the file has opened.
                json.Wait();
                if (json.IsFaulted)
                {
                    throw new OperationException("The file could not be opened.", json.Exception);
                }

                var reader = new StreamReader(json.Result);
                var jsonEnd = reader.ReadToEnd();
                // The file must hold an array of ConfigurationKeyValues blocks, one per
                // configuration.
                var ckEnum = JsonConvert.DeserializeObject<IEnumerable<ConfigurationKeyValues>>(jsonEnd);
                ret = new TKeyValues();
                // Takes the first block whose Configuration string equals the enum name, and
                // ignores any later duplicates. With no match, null is passed on to
                // SetConfigurationKeyValues.
                ret.SetConfigurationKeyValues(ckEnum.Where(x => x.Configuration == configuration.ToString()).FirstOrDefault());

            }

            return ret;
        }

        /// <summary>
        /// Save the key values to a file in json format.
        /// </summary>
        /// <param name="textWriter"></param>
        /// <param name="configKeyValues"></param>
        public void SaveKeyValues(TextWriter textWriter, IEnumerable<ConfigurationKeyValues> configKeyValues)
        {
            // Writes the same array shape that LoadKeyValues reads back.
            textWriter.Write(JsonConvert.SerializeObject(configKeyValues));
        }

        /// <summary>
        /// Determines if this loader is set to a valid file. Will throw an exception if the
        /// file could not be opened.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            var ret = false;
            using (var provider = FileProviderFactory.Create(_uri))
            {
                var json = provider.OpenFileAsync();
                json.Wait();
                if (json.IsFaulted)
                {
                    throw new OperationException("Could not open the file.", json.Exception);
                }

                var reader = new StreamReader(json.Result);
                var jsonEnd = reader.ReadToEnd();
                // Valid means the file opened and has at least one character. The content is not
                // parsed here, so malformed JSON still counts as valid.
                ret = jsonEnd.Length > 0;
            }
            return ret;
        }
    }
}
