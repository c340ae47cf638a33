/*
 * Holds one configuration entry as a key, a string value and an encryption flag, serialized under
 * lowercase JSON names, while the typed views are left out of YAML. Setting any of the three
 * properties raises PropertyChanged and then marks the entry dirty with a second "IsDirty"
 * notification. Callers read the flag with IsDirty and clear it with ResetIsDirty. The typed
 * accessors parse the stored string again on every read.
 */
using Common.Error.Exceptions;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using YamlDotNet.Serialization;

namespace Common.Configuration.Model
{
    [Serializable, KnownType(typeof(ConfigurationValue))]
    [DataContract(IsReference = false, Name = "Common.Configuration.Model.ConfigurationValue", Namespace = "")]
    public class ConfigurationValue : INotifyPropertyChanged
    {

        private bool _encrypted;
        /// <summary>
        /// Set only by SetDirty and cleared only by ResetIsDirty.
        /// </summary>
        private bool _isDirty;
        private string _value;
        private string _key;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty(PropertyName = "value")]
        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                // There is no equality check, so assigning the same string still raises the event
                // and marks the entry dirty.
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        [JsonProperty(PropertyName = "key")]
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                RaisePropertyChanged("Key");
            }
        }

        [JsonProperty(PropertyName = "encrypted")]
        public bool Encrypted
        {
            get { return _encrypted; }
            set
            {
                _encrypted = value;
                RaisePropertyChanged("Encrypted");
            }
        }

        [YamlIgnore]
        public int IntValue
        {
            get
            {
                // A value such as "42" yields 42, while "4.2", "" or null fails to parse and
                // throws OperationException.
                int value = 0;
                if (!int.TryParse(Value, out value))
                {
                    throw new OperationException("Could not parse " + Value + " into an int.");
                }
                return value;
            }
        }

        [YamlIgnore]
        public long LongValue
        {
            get
            {
                long value = 0;
                if (!long.TryParse(Value, out value))
                {
                    throw new OperationException("Could not parse " + Value + " into an long.");
                }
                return value;
            }
        }

        [YamlIgnore]
        public string StringValue
        {
            get
            {
                return Value;
            }
        }

        [YamlIgnore]
        public bool BoolValue
        {
            get
            {
                // bool.TryParse ignores case, so "True" and "false" parse, but "1" or "yes"
                // throws.
                bool value = false;
                if (!bool.TryParse(Value, out value))
                {
                    throw new OperationException("Could not parse " + Value + " into an boolean.");
                }
                return value;
            }
        }

        [YamlIgnore]
        public double NumberValue
        {
            get
            {
                // double.TryParse uses the current culture, so "1.5" may fail where the decimal
                // separator is a comma.
                double value = 0;
                if (!double.TryParse(Value, out value))
                {
                    throw new OperationException("Could not parse " + Value + " into a double.");
                }
                return value;
            }
        }

        public bool IsDirty()
        {
            return _isDirty;
        }

        public void ResetIsDirty()
        {
            _isDirty = false;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised and SetDirty is skipped, so the entry never
            // becomes dirty.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                SetDirty();
            }
        }

        protected void SetDirty()
        {
            // The dirty flag is set only when a handler is attached, and the "IsDirty"
            // notification follows the property's own notification.
            if (PropertyChanged != null)
            {
                _isDirty = true;
                PropertyChanged(this, new PropertyChangedEventArgs("IsDirty"));
            }
        }

        public ConfigurationValue() { }
    }

}
