using Common.Error;
using Common.Utility.Exceptions;
using Common.Configuration;
using Common.Utility.Interfaces;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Common.Utility
{
    /// <summary>
    /// Abstract class for the command entrypoint class, such as DBUpgrade.cs.
    /// The derived classes represent a command that then can be executed from
    /// a console.
    /// </summary>
    /// <example>
    /// 
    /// <para>
    /// So, using the AbstractBaseConsole, this call, XYZ db, would call the
    /// XYZ.cs class, which should derive from this class.
    /// </para>
    /// <code>
    /// class XYZ : AbstractEntrypoint
    /// {
    ///     public override string CommandHelp
    ///     {
    ///        get { return "&lt;commandName:(value)&gt; - Help.";}
    ///     }
    ///     protected override int StartCommand(Dictionary&lt;string, string> parsedArguments)
    ///     {
    ///         return foo;
    ///     }
    /// }
    /// </code>
    /// </example>
    public abstract class AbstractEntrypoint : IUtilityCommand
    {
        private string _encryptedDestructiveOperationPWD;
        private string _encryptedSensitiveOperationPWD;
        private bool _commandIsDestructive;
        private bool _commandIsSensitive;

        /// <summary>
        /// Abstract property for printing command help.
        /// </summary>
        public abstract string CommandHelp { get; }

        /// <summary>
        /// Abstract method to run the command.
        /// </summary>
        /// <param name="parsedArguments">Parsed arguments</param>
        /// <returns>int value of (0) - success; a positive value is a failure.</returns>
        protected abstract int StartCommand(Dictionary<string, string> parsedArguments);
       

        /// <summary>
        /// The parsed arguments of the form (ARG:VALUE). This is a key and value of arguments after the main argument
        /// that passed the class name, e.g. DBUpgrade.cs.
        /// </summary>
        private Dictionary<string, string> _arguments = new Dictionary<string, string>();

        /// <summary>
        /// Constructs the entrypoint; a command is destructive or sensitive when the matching encrypted password is supplied.
        /// </summary>
        protected AbstractEntrypoint(string encryptedDestructiveOperationPWD = null, string encryptedSensitiveOperationPWD = null)
        {
            this._encryptedDestructiveOperationPWD = encryptedDestructiveOperationPWD;
            this._encryptedSensitiveOperationPWD = encryptedSensitiveOperationPWD;
            this._commandIsDestructive = !string.IsNullOrEmpty(encryptedDestructiveOperationPWD);
            this._commandIsSensitive = !string.IsNullOrEmpty(encryptedSensitiveOperationPWD);
        }

        protected static string DefaultDestructiveOperationPwd
        {
            get
            {
                return EncryptDecrypt.Encrypt("{DESTRUCTIVE_OPERATION_PASSWORD}");
            }
        }

        protected static string DefaultSensitiveOperationPwd
        {
            get
            {
                return EncryptDecrypt.Encrypt("{SENSITIVE_OPERATION_PASSWORD}");
            }
        }

        public virtual string CommandName
        {
            get
            {
                return this.GetType().Name;
            }
        }


        /// <summary>
        /// The only real method in the class.  An array of arguments, since console params are space delmited.
        /// </summary>
        /// <param name="args">Array of arguments, typically passed from the console</param>
        /// <returns>int value of (0) - success; a positive value is a failure.</returns>
        public int ExecuteCommand(string [] args)
        {
            this._arguments = ParseArguments(args);

            if (this._commandIsDestructive)
            {
                AbortOnDestructive();
                CheckDestructiveOperationPWD(this._arguments);
            }

            if (this._commandIsSensitive)
            {
                CheckSensitiveOperationPWD(this._arguments);
            }

            return StartCommand(this._arguments);
           
        }


        #region Private
        private Dictionary<string, string> ParseArguments(string [] args)
        {
            Dictionary<string, string> argList = new Dictionary<string, string>();
            KeyValuePair<string, string> kv;
            var counter = 0;
            foreach(var arg in args)
            {
                if(counter++ > 0) //skip the first arg;
                {
                    kv = GetArgumentAsKey(arg);
                    argList.Add(kv.Key, kv.Value);
                }
            }
            return argList;
        }

        private KeyValuePair<string, string> GetArgumentAsKey(string argString)
        {
            if(!argString.Contains(":") || (argString.Contains(":") && argString.IndexOf(":") == 0) 
                || (argString.Contains(":") && argString.IndexOf(":") == argString.Length - 1))
            {
                throw new UtilityParsingException("Could not parse argument: " +
                    argString + ". Arguments must be structured as <ARG>:<VALUE>");
            }
            return new KeyValuePair<string, string>(argString.Substring(0, argString.IndexOf(":")),
                argString.Substring(argString.IndexOf(":") + 1));
        }

        private void AbortOnDestructive()
        {
            var config = ConfigurationConstants.CurrentConfiguration;

            if (config == ConfigurationConstants.ConfigurationEnum.DEV 
                || config == ConfigurationConstants.ConfigurationEnum.LOCAL)
            {
                var envVarsNames = Environment.GetEnvironmentVariables();

                //if local or dev, abort on destructive; we only do this currently.
                if (!envVarsNames.Contains(UtilityConstants.ALLOW_DESTRUCTIVE_ENV_VAR_NAME))
                {
                    throw new DestructiveOpertionException("THIS ACTIVITY IS NOT ALLOWED " +
                        $"BECAUSE YOU ARE IN {config} CONFIGURATION AND THE ACTIVITY YOU HAVE CHOSEN TO PERFORM " +
                        "WILL DO PERMANENT DAMAGE! IF you must do the operation, you will need to set the " +
                        "environmental variable ALLOW_DESTRUCTIVE, before proceeding!");
                }
            }
        }

        /// <summary>
        /// Gets the argument via the argumentNameToGet param, e.g. this is the X in (key:value)
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="argumentNameToGet">The argument name (key) to search for</param>
        /// <returns>The value, e.g. Y, of the key/value pair (key:value)</returns>
        /// <exception cref="UtilityParsingException">If the key was not found, this exception
        /// will be thrown.</exception>
        protected string GetArgument(Dictionary<string, string> args, string argumentNameToGet)
        {
            ValidateArgument(args, argumentNameToGet);
            return args[argumentNameToGet];
        }

        /// <summary>
        /// Gets the argument but if the argument is absent, returns the empty string.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="argumentNameToGet">The argument name to get.</param>
        /// <returns>The value, e.g. Y, of the key/value pair (key:value) or
        /// empty string, if the argument is absent.</returns>
        protected string GetArgumentEmptyIfAbsent(Dictionary<string, string> args, string argumentNameToGet)
        {
            var val = string.Empty;
            if(args.ContainsKey(argumentNameToGet))
            {
                val = args[argumentNameToGet];
            }
            return val;

        }

        /// <summary>
        /// Gets the argument but if the argument is absent, returns the null value.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="argumentNameToGet">The argument name to get.</param>
        /// <returns>The value, e.g. Y, of the key/value pair (key:value) or
        /// null, if the argument is absent</returns>
        protected string GetArgumentNullIfAbsent(Dictionary<string, string>args, string argumentNameToGet)
        {
            string val = null;
            if (args.ContainsKey(argumentNameToGet))
            {
                val = args[argumentNameToGet];
            }
            return val;
        }

        protected void ValidateArgument(Dictionary<string, string> args, string argumentName)
        {
            if(!args.ContainsKey(argumentName))
            {
                throw new UtilityParsingException("Could not find argument: " + argumentName);
            }
        }

        public virtual string AllCommandHelp
        {
            get
            {
                return DestructiveOperationArgumentHelp() +
                       SensitiveOperationArgumentHelp() +
                       CommandHelp;
            }
        }
        
        protected string FormatRequiredArgumentCommandHelp(string argument, string argumentValue, string argumentHelp)
        {
            return "<" + argument + ":(" + argumentValue + ")>\n" +
                " - " +
                argumentHelp + "\n";
        }

        protected string FormatOptionalArgumentCommandHelp(string argument, string argumentValue, string argumentHelp)
        {
            return "[" + argument + ":(" + argumentValue + ")] - " +
                 argumentHelp;
        }

        private string DestructiveOperationArgumentHelp()
        {
            string help = string.Empty;
            if (this._commandIsDestructive)
            {
                help = FormatRequiredArgumentCommandHelp("Destructive", "Password to use", 
                    "You need to supply a destructive operation password, because the command can do damage.");
            }
            return help;
        }

        private string SensitiveOperationArgumentHelp()
        {
            string help = string.Empty;
            if(this._commandIsSensitive)
            {
                help = FormatRequiredArgumentCommandHelp("Sensitive", "Password to use",
                    "You need to supply a sensitive operation password, because the command displays sensitive information.");
            }
            return help;
        }

        private void CheckDestructiveOperationPWD(Dictionary<string, string> args)
        {
            var destOpParam = GetArgumentEmptyIfAbsent(args, "Destructive");
            if(string.IsNullOrEmpty(destOpParam) && !string.IsNullOrEmpty(this._encryptedDestructiveOperationPWD))
            {
                throw new DestructiveOpertionException("You must supply a password, in the " +
                    "Destructive argument, as this operation can cause damage.");
            }

            if (!string.IsNullOrEmpty(this._encryptedDestructiveOperationPWD) &&
                EncryptDecrypt.Decrypt(this._encryptedDestructiveOperationPWD) != destOpParam)
            {
                throw new DestructiveOpertionException("The destructive operation password was not correct. Operation aborted.");
            }
        }

        private void CheckSensitiveOperationPWD(Dictionary<string, string> args)
        {
            var sensitiveOpParam = GetArgumentEmptyIfAbsent(args, "Sensitive");
            if (string.IsNullOrEmpty(sensitiveOpParam) && 
                !string.IsNullOrEmpty(this._encryptedSensitiveOperationPWD))
            {
                throw new Common.Error.Exceptions.OperationException("You must supply a password, in the " +
                    "Sensitive argument, as this operation produces sensitive information.");
            }

            if (!string.IsNullOrEmpty(this._encryptedSensitiveOperationPWD) &&
                EncryptDecrypt.Decrypt(this._encryptedSensitiveOperationPWD) != sensitiveOpParam)
            {
                throw new Common.Error.Exceptions.OperationException("The sensitive operation password was not correct. Operation aborted.");
            }
        }
        #endregion
    }
}
