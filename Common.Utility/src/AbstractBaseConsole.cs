/*
 * Runs one command-line utility entirely from the constructor. It calls the derived
 * InitializeConfiguration, takes args[0] as the command name, parses it into TCommandEnum and
 * creates the matching IUtilityCommand class by reflection from the entry assembly. It then prints
 * help if no command was made, writes machine, configuration and version banners, and runs the
 * command with the full argument array. ConsoleErrorHandler turns any exception from the command
 * into a failure code, and the final code goes to Environment.ExitCode. Because all of this
 * happens in the base constructor, the overrides it calls run before any derived constructor body.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Configuration;
using Common.Error;
using Common.Utility.Interfaces;
using Common.Utility.Exceptions;
using Common.Utility.Versioning;
using Microsoft.Extensions.Logging;

namespace Common.Utility
{
    /// <summary>
    /// Abstract base console for command-line utilities.
    /// </summary>
    /// <typeparam name="TCommandEnum">Generic type.  This must be an enumeration class.  It is 
    /// the same as an Enum but cannot be specialized as an Enum as we cannot use
    /// Enum as a constraint type.</typeparam>
    /// <remarks>Testability is ensured by making methods virtual that talk to the console.</remarks>
    public abstract class AbstractBaseConsole<TCommandEnum> where TCommandEnum : struct
    {
        /// <summary>
        /// _versionInfo and _args are assigned only inside InitializeAndStartCommand, before
        /// ValidateArgs and ShowCurrentVersion read them.
        /// </summary>
        private VersionInfo _versionInfo;
        private string[] _args;
        /// <summary>
        /// Filled as the out target of Enum.TryParse; ShowHelp reparses every member name, so after
        /// help is shown it holds the last value parsed rather than the requested command.
        /// </summary>
        private TCommandEnum _command;
        private ConsoleErrorHandler _errorHandler;

        protected abstract void InitializeConfiguration();

        protected AbstractBaseConsole(string[] args, VersionInfo versionInfo)
        {
            // Called first, from the base constructor, so an override cannot rely on anything set
            // in the derived constructor body.
            InitializeConfiguration();
            _errorHandler = new ConsoleErrorHandler();
            InitializeAndStartCommand(args, versionInfo);
        }

        private void InitializeAndStartCommand(string[] args, VersionInfo versionInfo)
        {
            var commandStr = GetCommandString(args);
            // Returns null for a missing or unparseable name. A parsed name with no creatable
            // class throws UtilityParsingException here, outside the try below, so that error
            // leaves the constructor instead of becoming an exit code.
            var command = ParseAndCreateUtilityCommand(commandStr);

            var returnVal = UtilityConstants.UTILITY_FAILURE;
            _versionInfo = versionInfo;
            _args = args;

            ValidateArgs(); //... private
            InitializeCommand(command, args);

            if (command != null)
            {
                try
                {
                    // The whole array is passed, command name included; AbstractEntrypoint skips
                    // index 0 when it parses ARG:VALUE pairs.
                    returnVal = command.ExecuteCommand(args);
                }
                catch (Exception E)
                {
                    // ErrorHandle logs and prints the exception and returns UTILITY_FAILURE, so a
                    // throwing command ends as a failure exit code.
                    returnVal = this._errorHandler.ErrorHandle(E);
                }
            }
            else
            {
                UtilityConstants.LOG.LogError(string.Format("Command, {0}, was not created, exiting with failure.", command));
                returnVal = UtilityConstants.UTILITY_FAILURE;
            }

            // Only a positive value counts as failure; zero, and also any negative value, take the
            // success message.
            if (returnVal > 0)
            {
                Console.WriteLine("Command failed. See log for details.");
            }
            else
            {
                Console.WriteLine($"Command {commandStr}, succeeded.");
            }
            // The process exit code carries the command's result back to a calling script or batch
            // file.
            System.Environment.ExitCode = returnVal;
        }

        private void ValidateArgs()
        {
            Validation.Ck(x =>
            {
                //ensure arguments are always sent, if we have an external console, such as one calling from a .bat file.
                x.Null($"Version information must not be null.", _versionInfo);
                x.Null($"There must be at least one argument.", _args);
            });
        }

        private void InitializeCommand(Interfaces.IUtilityCommand command, string[] args)
        {
            if (command != null)
            {
                Console.WriteLine("Running utility: " + command.CommandName);
            }
            else
            {
                Console.WriteLine("No command specified.");
                ShowHelp();
            }
            ShowSystemInfo();// - private
            ShowCurrentConfiguration(); //- private
            ShowCurrentVersion(); // - private
        }


        /// <summary>
        /// Builds an instance of every enum member's class just to read its AllCommandHelp. Each
        /// member name therefore needs a matching class in the entry namespace, or
        /// UtilityParsingException is thrown while printing help.
        /// </summary>
        private void ShowHelp()
        {
            // Enum.GetNames throws ArgumentException if TCommandEnum is not an enum, which the
            // struct constraint cannot prevent.
            string[] utilityCommands = Enum.GetNames(typeof(TCommandEnum));
            
            Console.WriteLine("\n\nUsage:");
            foreach (var commandKey in utilityCommands)
            {
                var command = ParseAndCreateUtilityCommand(commandKey);
                Console.WriteLine("---");
                Console.WriteLine(GetUtilityExeName + " " + commandKey + "\n " + command.AllCommandHelp);
            }
        }

        /// <summary>
        /// Derived classes should override this if the command classes will be 
        /// located in a different namespace.
        /// </summary>
        /// <returns>The namespace string.</returns>
        protected virtual string GetEntrypointNamespace()
        {
            // Defaults to the namespace of the concrete console class, so command classes placed
            // next to it are found.
            return this.GetType().Namespace;
        }

        private string GetCommandString(string [] args)
        {
            string commandStr = null;

            if (args.Length >= 1)
            {
                commandStr = args[0];
            }
            return commandStr;
        }

        private Interfaces.IUtilityCommand ParseAndCreateUtilityCommand(string commandStr)
        {
            IUtilityCommand command = null;
            // Trim allows surrounding spaces. The TryParse overload used is case-sensitive, and a
            // numeric string such as "1" also parses, to enum value 1 whether or not a member has
            // it.
            if (!string.IsNullOrEmpty(commandStr) && Enum.TryParse(commandStr.Trim(), out this._command))
            {
                command = CreateUtilityCommand(this._command);
            }
            else if (string.IsNullOrEmpty(commandStr))
            {
                UtilityConstants.LOG.LogDebug("Command string was null or empty.");
            }
            else
            {
                UtilityConstants.LOG.LogDebug("Could not parse " + commandStr + " into a command.");
            }
            return command;
        }

        private Interfaces.IUtilityCommand CreateUtilityCommand(TCommandEnum command)
        {
            // The type name is namespace plus enum name: for example, namespace Tools.Console and
            // member Upgrade give Tools.Console.Upgrade. The lookup ignores case, needs a public
            // parameterless constructor, and yields null when the type is missing or is not an
            // IUtilityCommand.
            IUtilityCommand utilityCommand = Assembly.GetEntryAssembly().CreateInstance(GetEntrypointNamespace() + "." +
                command.ToString(), true) as IUtilityCommand;

            if(utilityCommand == null)
            {
                throw new UtilityParsingException("Could not create command class: " + GetEntrypointNamespace() + "." +
                command.ToString() + ". ");
            }
            return utilityCommand;
        }

        protected virtual string GetUtilityExeName
        {
            get
            {
                return "Utility";
            }
        }

        private void ShowSystemInfo()
        {
            Console.WriteLine("*****************************************************");
            Console.WriteLine("Machine Name: " + Environment.MachineName);
            Console.WriteLine("LogLevel: " + ConfigurationConstants.LOGLEVEL);
            WriteEnvironmentalVariables();
            Console.WriteLine("*****************************************************");
            UtilityConstants.LOG.LogInformation("Running utility from machine: " + Environment.MachineName + ".");
        }

        private void WriteEnvironmentalVariables()
        {
            var envVarsDict = Environment.GetEnvironmentVariables();
            // A path relative to the current working directory, not to the executable.
            var fileName = string.Format(".{0}EnvVars.txt", Path.DirectorySeparatorChar);
            Console.WriteLine("Environmental Variables written to: " + fileName);

            // File.OpenWrite does not truncate, so without this delete a shorter new list would
            // leave trailing bytes from the previous file.
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }

            using (var fs = System.IO.File.OpenWrite(fileName))
            using (var sw = new StreamWriter(fs))
            {
                foreach(var key in envVarsDict.Keys)
                {
                    sw.WriteLine(string.Format("Key: {0} Value: {1}", key, envVarsDict[key]));
                }
            }
        }

        private void ShowCurrentConfiguration()
        {
            Console.WriteLine("*****************************************************");
            Console.WriteLine(string.Format("Configuration: {0}", ConfigurationConstants.CurrentConfiguration));
            Console.WriteLine("*****************************************************");
        }

        private void ShowCurrentVersion()
        {
            Console.WriteLine("*****************************************************");
            // CreateDateTime is printed with its default ToString and labelled UTC without any
            // conversion here.
            Console.WriteLine("Version: " + this._versionInfo.VersionString + "," + this._versionInfo.CreateDateTime.ToString() + " UTC");
            Console.WriteLine("*****************************************************");
        }

    }
}
