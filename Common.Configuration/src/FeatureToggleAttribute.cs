/*
 * Marks a property or method as a feature toggle with a required description and records the name
 * of the marked member.
 */
using System;
using System.Runtime.CompilerServices;
using Common.Error;

namespace Common.Configuration
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class FeatureToggleAttribute : Attribute
    {
        string _description;
        string _propertyName;

        /// <summary>
        /// CallerMemberName fills propertyName with the name of the member the attribute is applied
        /// to.
        /// </summary>
        public FeatureToggleAttribute(string description,[CallerMemberName] string propertyName = null)
        {
            Validation.Ck(v => v.NullOrEmpty("Description must not be null or empty on a feature toggle.", description));
            _description = description;
            _propertyName = propertyName;
        }
        public string PropertyName { get { return _propertyName; } }
        public string Description { get { return _description; } }
    }
}
