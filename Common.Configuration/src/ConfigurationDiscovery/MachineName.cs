using Common.Configuration.Exceptions;
using Common.Configuration.Interfaces;
using Common.Error;
using System;
using System.Collections.Generic;

namespace Common.Configuration.ConfigurationDiscovery
{
    /// <summary>
    /// Use this discovery type to determine the configuration when the server is named such
    /// that if you see the server name you know the configuration. For example a machine named
    /// DS-UNIT-XX1 is the unit test configuration.
    ///
    /// You set the environmental variable with the computer name when initializing this type, usually
    /// when you call the system config (in SysInit.cs), then you can add the discovery method
    /// ((MachineName) _configurationDiscovery).Add("DS-UNIT-XX6", ConfigurationEnum.UnitTest);
    ///
    /// for unit test computers and
    ///
    /// ((MachineName) _configurationDiscovery).Add("DS-PROD-XX1", ConfigurationEnum.Production);
    /// for production computers.
    /// </summary>
    public class MachineName : Dictionary<string, ConfigurationConstants.ConfigurationEnum>, IConfigurationDiscovery
    {
        /// <summary>
        /// Keys are machine names, matched by the dictionary's default case-sensitive comparer.
        /// Lookups try the exact name, then its upper-cased form, so registering names in upper
        /// case matches any casing of the variable.
        /// </summary>
        private string _computerNameEnvVarName;

        /// <summary>
        /// Constructor for the discovery.
        /// </summary>
        /// <param name="computerNameEnvVarName">The name of the environmental variable that contains the
        /// current machine name.</param>
        public MachineName(string computerNameEnvVarName)
        {
            _computerNameEnvVarName = computerNameEnvVarName;
            ValdiateClassFields();
        }

        private void ValdiateClassFields()
        {
            Validation.Ck(x =>
            {
                x.NullOrEmpty("Environmental variable name cannot be null or empty.", _computerNameEnvVarName);
                // The variable must exist at construction time. If it is gone at discovery, the
                // null name throws inside the try and goes to the error handler.
                x.True("Environmental variable does not exist.", Environment.GetEnvironmentVariables().Contains(_computerNameEnvVarName));
            });
        }

        /// <summary>
        /// Will discover the configuration based on the computer name in the
        /// environmental variable.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DiscoveryException">Thrown if the configuration cannot be discovered.</exception>
        public ConfigurationConstants.ConfigurationEnum DiscoverConfiguration()
        {
            ConfigurationConstants.ConfigurationEnum ret = ConfigurationConstants.DEFAULT_CONFIGURATION;
            Validation.Ck(x =>
            {
                x.Null("Machine name to configuration container cannot be null.", this);
                // Discovery needs at least one registered machine name.
                x.NullOrEmptyContainer("Machine name to configuration was empty. Set the names of the computers with the configurations, typically in a SysInit.", this);
            });

            try
            {
                // check to see if the computer name is found in the list, this happens when a computer is added to be configured
                // usually done in the SysInit for the computer.
                string computerName = GetComputerName();
                if (!ContainsKey(computerName) && !ContainsKey(computerName.ToUpper()))
                {
                    throw new DiscoveryException("Machine name: " + computerName + " does not exist in the container of computer to configurations. Have you added the computer name when the discovery was setup?");
                }

                // the computer was found, or the upper cased version was found.
                if (ContainsKey(computerName))
                {
                    ret = this[computerName];
                }
                else
                {
                    ret = this[computerName.ToUpper()];
                }
            }
            catch (Exception ex)
            {
                // If the handler does not rethrow, DEFAULT_CONFIGURATION is returned.
                ConfigurationConstants.ERROR_HANDLER.DiscoveryErrorHandle(ex);
            }
            return ret;
        }

        /// <summary>
        /// For debugging, the ToString will give some debug information about the members of
        /// this type.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Unlike DiscoverConfiguration, this looks up the exact name only. It throws when the
            // name is registered only in upper case or not at all.
            return string.Format("Computer name discovery, computer name env var was: {0} the computer name was: {1}, and the configuration was: {2}",
                _computerNameEnvVarName,
                GetComputerName(),
                this[GetComputerName()]);
        }

        private string GetComputerName()
        {
            return System.Environment.GetEnvironmentVariable(_computerNameEnvVarName);
        }
    }
}
