/*
 * Finds the configuration on an Elastic Beanstalk Windows host by reading its container
 * configuration file as JSON and walking down to the iis.env list of NAME=VALUE strings. The value
 * of the ASPNETCORE_ENVIRONMENT entry is parsed into a ConfigurationEnum. A missing file, section
 * or entry, or a value that won't parse, throws DiscoveryException, which lets a caller such as
 * MultiConfig move on to its next discovery.
 */
using Common.Configuration.Exceptions;
using Common.Configuration.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

namespace Common.Configuration.ConfigurationDiscovery
{
    /// <summary>
    /// Gets the configuration from the AWS environmental variables.
    /// The json document has the configuration information.
    /// </summary>
    public class EC2ConfigurationDiscovery : IConfigurationDiscovery
    {
        /// <summary>
        /// Discovery's the configuration from the AWS context, throws if an error occurs
        /// or the configuration could not be determined.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DiscoveryException">Thrown when the env var could not be found.</exception>
        public ConfigurationConstants.ConfigurationEnum DiscoverConfiguration()
        {
            if (!System.IO.File.Exists("C:\\Program Files\\Amazon\\ElasticBeanstalk\\config\\containerconfiguration"))
            {
                throw new DiscoveryException("The containerconfiguration does not exist.");
            }

            var json = JObject.Parse(System.IO.File.ReadAllText("C:\\Program Files\\Amazon\\ElasticBeanstalk\\config\\containerconfiguration"));
            if (json == null)
            {
                throw new DiscoveryException("The containerconfiguration file could not be parsed.");
            }

            // Values() on the root yields each property's value, and that value's Path is the
            // property name, so this picks the value of the top-level "iis" property.
            var iis = json.Values().Where(x => x.Path == "iis").FirstOrDefault();
            if (iis == null)
            {
                throw new DiscoveryException("There is no iis section in the containerconfiguration file.");
            }

            var iisEnv = iis.Values().Where(x => x.Path == "iis.env").FirstOrDefault();
            if (iisEnv == null)
            {
                throw new DiscoveryException("There is no iis.env section in the containerconfiguration file.");
            }

            // Each iis.env item is read as a string, and the first one whose upper-cased text
            // contains ASPNETCORE_ENVIRONMENT is used, so the name matches in any letter case.
            var configVar =
                iisEnv.Values().Where(x =>
                x.Value<string>().ToUpper().Contains("ASPNETCORE_ENVIRONMENT")).FirstOrDefault();

            if (configVar == null)
            {
                throw new DiscoveryException("There is no ASPNETCORE_ENVIRONMENT in the iis.env section in the containerconfiguration file.");
            }

            if (!configVar.Value<string>().Contains("="))
            {
                throw new DiscoveryException("The iis.env section must contain <NAME>=<VALUE>, instead it was " + configVar.Value<string>() + ".");
            }

            var config = configVar.Value<string>().Split('=');
            // Exactly one '=' is allowed: "ASPNETCORE_ENVIRONMENT=Production" splits into two
            // parts, while "A=B=C" splits into three and throws.
            if (config == null || (config != null && config.Length != 2))
            {
                throw new DiscoveryException("Could not parse one of the configurations from " + configVar.Value<string>() + ".");
            }

            var ret = ConfigurationConstants.DEFAULT_CONFIGURATION;
            // The text after '=' must name a ConfigurationEnum member, and this TryParse overload
            // is case-sensitive, so "production" fails where "Production" succeeds.
            if (!Enum.TryParse(config[1], out ret))
            {
                throw new DiscoveryException("Could not parse one of the configurations from " + config[1] + ".");
            }

            return ret;
        }
    }
}
