using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using YamlDotNet.Serialization;
using Common.Configuration.Interfaces;
using Common.Configuration.Model;
using Common.File.Service;
using Common.Error.Exceptions;

namespace Common.Configuration.KeyValueLoader
{
    /// <summary>
    /// A YAML loader for the YAML file format, load your configurations from a YAML file.
    /// </summary>
    /// <typeparam name="TKeyValues"></typeparam>
    public class YAMLKeyValuesLoader<TKeyValues> : IKeyValuesLoader<TKeyValues> where TKeyValues : BaseKeyValues, new()
    {
        private Uri _uri;

        /// <summary>
        /// Constructor takes a path to the configuration file or discovery.
        /// </summary>
        /// <param name="uri"></param>
        public YAMLKeyValuesLoader(Uri uri)
        {
            this._uri = uri;
        }

        /// <summary>
        /// Loads the key values, will throw an exception if the file could not be opened.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public TKeyValues LoadKeyValues(ConfigurationConstants.ConfigurationEnum configuration)
        {
            TKeyValues ret = null;
            using (var provider = FileProviderFactory.Create(_uri))
            {
                // This blocks the calling thread until the file has opened. The provider is
                // disposed after each call, so the file is reopened on every load.
                var task = provider.OpenFileAsync();
                task.Wait();
                if (task.IsFaulted)
                {
                    throw new OperationException("Error opening YAML file.", task.Exception);
                }

                var reader = new StreamReader(task.Result);

                var deserializer = new Deserializer();
                // The document must be a YAML sequence of ConfigurationKeyValues blocks, one per
                // configuration.
                var configs = deserializer.Deserialize<IEnumerable<ConfigurationKeyValues>>(reader.ReadToEnd());
                ret = new TKeyValues();
                // Takes the first block whose Configuration string equals the enum name, and
                // ignores any later duplicates. With no match, null is passed on to
                // SetConfigurationKeyValues.
                ret.SetConfigurationKeyValues(configs.Where(x => x.Configuration == configuration.ToString()).FirstOrDefault());
            }

            return ret;
        }

        /// <summary>
        /// Save the key values to a YAML file.
        /// </summary>
        /// <param name="textWriter"></param>
        /// <param name="configKeyValues"></param>
        public void SaveKeyValues(TextWriter textWriter, IEnumerable<ConfigurationKeyValues> configKeyValues)
        {
            var serializer = new Serializer();
            // Writes the same sequence shape that LoadKeyValues reads back.
            serializer.Serialize(textWriter, configKeyValues);
        }

        /// <summary>
        /// Determines if this loader is set to a valid file. Will throw an exception if the
        /// file could not be opened.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            bool ret = false;
            using (var provider = FileProviderFactory.Create(_uri))
            {
                var task = provider.OpenFileAsync();
                task.Wait();
                if (task.IsFaulted)
                {
                    throw new OperationException("Error opening YAML file.", task.Exception);
                }
                var reader = new StreamReader(task.Result);
                // Valid means the file opened and is non-empty. The YAML is not parsed here.
                ret = reader.ReadToEnd().Length > 0;
            }
            return ret;
        }
    }
}
