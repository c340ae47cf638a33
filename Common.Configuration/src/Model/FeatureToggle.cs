/*
 * Carries a feature toggle's name and description, which Json.NET reads and writes under the
 * property names "name" and "description".
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Common.Configuration.Model
{
    [Serializable]
    [KnownType(typeof(FeatureToggle))]
    [DataContract(IsReference = false, Name = "Common.Configuration.Model.FeatureToggle", Namespace = "")]
    public class FeatureToggle
    {
        private FeatureToggleAttribute _attr;

        public FeatureToggle() { }

        /// <summary>
        /// Name comes from the attribute's PropertyName, and Description is copied as is.
        /// </summary>
        public FeatureToggle(FeatureToggleAttribute attr)
        {
            this.Name = attr.PropertyName;
            this.Description = attr.Description;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
    }
}
