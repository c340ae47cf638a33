/*
 * An options factory that builds a TOptions by matching each writable public property name to a
 * key in the key/values, where environment variables are checked first. int, bool, long and double
 * properties use the typed accessors, and other properties get the raw Value. The name argument of
 * Create is not used.
 */
using Common.Configuration.Interfaces;
using Common.Error;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Reflection;

namespace Common.Configuration
{
    public class OptionsFactoryKVsConverter<TKVs, TOptions> : IOptionsFactory<TOptions>
        where TKVs : BaseKeyValues
        where TOptions : class, new()
    {
        TKVs _kvs;
        public OptionsFactoryKVsConverter(TKVs keyValues)
        {
            _kvs = keyValues;
            // The key/values must be non-null and already set when the factory is built, not when
            // options are created.
            ValidateArgs();
        }
        void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.NullThrow("Key values cannot be null in order to do conversion.", _kvs);
                v.True("Key values must be initialized to do the conversion.", _kvs.IsSet);
            });
        }
        public TOptions Create(string name)
        {
            TOptions cylOptions = new TOptions();
            PropertyInfo[] PIs = cylOptions.GetType().GetProperties();
            foreach (PropertyInfo pi in PIs)
            {
                if (pi.CanWrite)
                {
                    // The key is the property name exactly. For example, property Port reads the
                    // environment variable Port, then PORT, then the loaded key "Port".
                    if (_kvs.HasKey(pi.Name))
                    {
                        pi.SetValue(cylOptions, GetObjectOnType(pi));
                    }
                    else
                    {
                        ConfigurationConstants.LOG.LogDebug("The key values does no have the key " + pi.Name + ". A conversion was not done.");
                    }
                }
                else
                {
                    ConfigurationConstants.LOG.LogDebug("Could not convert attribute " + pi.Name + " because it can't be written.");
                }
            }
            return cylOptions;
        }
        private object GetObjectOnType(PropertyInfo pi)
        {
            // The raw value is the result for every property type other than the four handled
            // below.
            object val = _kvs.GetVal(pi.Name).Value;
            if (pi.PropertyType == typeof(int))
            {
                val = _kvs.GetVal(pi.Name).IntValue;
            }
            else if (pi.PropertyType == typeof(bool))
            {
                val = _kvs.GetVal(pi.Name).BoolValue;
            }
            else if (pi.PropertyType == typeof(long))
            {
                val = _kvs.GetVal(pi.Name).LongValue;
            }
            else if (pi.PropertyType == typeof(double))
            {
                val = _kvs.GetVal(pi.Name).NumberValue;
            }
            return val;
        }
    }
}
