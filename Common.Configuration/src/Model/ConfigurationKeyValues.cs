/*
 * Holds a named list of configuration values and tracks a dirty flag that is raised through
 * INotifyPropertyChanged. Setting Configuration notifies subscribers, then SetDirty marks the
 * object dirty and sends a second "IsDirty" notification; ResetIsDirty clears the flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using YamlDotNet.Serialization;

namespace Common.Configuration.Model
{
	[Serializable]
	[KnownType(typeof(ConfigurationKeyValues))]
	[DataContract(IsReference = false, Name = "Common.Configuration.Model.ConfigurationKeyValues", Namespace = "")]
	public class ConfigurationKeyValues : INotifyPropertyChanged
	{
		private bool _isDirty = false;
		private string _configuration;
		private List<ConfigurationValue> _configurationValues = new List<ConfigurationValue>();

		public ConfigurationKeyValues()
		{ }

		public ConfigurationKeyValues(BaseKeyValues kvs)
		{
			// Copies the source's values into a new list, so adding or removing items here leaves
			// the source list unchanged; the value objects themselves are shared.
			_configurationValues = new List<ConfigurationValue>(kvs.ConfigurationKeyValues.ConfigurationValues);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[JsonProperty( PropertyName = "name")]
		[YamlIgnore]
		public string Configuration
		{
			get { return _configuration; }
			set
			{
				// Subscribers are notified before the field changes, so a handler that reads
				// Configuration still sees the old value.
				RaisePropertyChanged( "Name" );
				_configuration = value;
			}
		}

		[JsonProperty( PropertyName = "configurationvalues")]
		[YamlIgnore]
		public List<ConfigurationValue> ConfigurationValues
		{
			get { return _configurationValues; }
		}

		public bool IsDirty()
		{
			return _isDirty;
		}

		public void ResetIsDirty()
		{
			_isDirty = false;
		}

		protected void RaisePropertyChanged(string inPropertyName)
		{
			PropertyChangedEventHandler changed = PropertyChanged;

			// With no handler attached, SetDirty is skipped, so changes leave IsDirty false.
			if (changed != null)
			{
				changed( this, new PropertyChangedEventArgs( inPropertyName ) );

				SetDirty();
			}
		}

		protected void SetDirty()
		{
			PropertyChangedEventHandler changed = PropertyChanged;

			if (changed != null)
			{
				_isDirty = true;

				changed( this, new PropertyChangedEventArgs( "IsDirty" ) );
			}
		}
	}
}
