/*
 * Gives derived models helpers that read and write string entries in a property dictionary, keyed
 * by the name of an AdditionalPropertiesEnum member. Reads check that the entry exists and holds a
 * non-empty string before returning it.
 */
using Microsoft.Extensions.Logging;
using TorsaNor.ScormContentPlayer.api.model;
using System;
using System.Collections.Generic;
using Common.Error;


namespace TrainingSystem.Domain.Models
{
    public class BaseModel
    {
        protected string AdditionalPropValue (IDictionary<string, object> additionalProperties, AdditionalPropertiesEnum additionalPropertiesEnum)
        {
            string retValue = null;
            if (HasAdditionalProp(additionalProperties, additionalPropertiesEnum))
            {
                // The cast cannot yield a non-string here, because HasAdditionalProp has already
                // rejected that case.
                retValue = additionalProperties[additionalPropertiesEnum.ToString()] as string;
            }
            return retValue;
            
        }
        protected bool HasAdditionalProp (IDictionary<string, object> additionalProperties, AdditionalPropertiesEnum additionalPropertiesEnum)
        {
            // False for a null dictionary, a missing key, a non-string value or an empty string;
            // for example, Pin mapped to "" reports false.
            return (null != additionalProperties && additionalProperties.ContainsKey(additionalPropertiesEnum.ToString()) && !String.IsNullOrEmpty(additionalProperties[additionalPropertiesEnum.ToString()] as string));
        }
        protected string UpdateOrAddAdditionalProp (IDictionary<string, object> additionalProperties, AdditionalPropertiesEnum additionalPropertiesEnum, string value)
        {
            // The indexer adds the key or overwrites it; a null dictionary throws here, unlike the
            // read helpers.
            additionalProperties[additionalPropertiesEnum.ToString()] = value;
            return value;
        }
    }
}
