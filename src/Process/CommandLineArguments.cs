/*
 * Parses arguments of the form -name=value into upper-cased keys, so names match regardless of
 * case. On request it converts a value to the caller's type and falls back to the default. Parsing
 * happens once in the constructor; GetArgumentValue upper-cases the requested name to match those
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RenlaVan.Interfaces.Process;


namespace RenlaVan.Utilities.Process
{
    public sealed class CommandLineArguments : ICommandLineArguments
    {
        private const string ArgumentPrefix = "-";
        private const string ArgumentPostfix = "=";

        private IDictionary<string, string> CommandLineOptions { get; }

        public ICommandLineArguments CommandLineArgumentsItf => this;

        public CommandLineArguments(IEnumerable<string> arguments)
        {
            CommandLineOptions = ParseCommandLineArguments(arguments);
        }

        private static IDictionary<string, string> ParseCommandLineArguments(IEnumerable<string> args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            Dictionary<string, string> commandLineOptions = new Dictionary<string, string>();
            foreach (string arg in args)
            {
                // An argument without the leading dash or without any '=' is skipped.
                if (arg.StartsWith(ArgumentPrefix, StringComparison.InvariantCulture) && arg.Contains(ArgumentPostfix))
                {
                    // E.g. "-Port=8080": '=' is at index 5, so the name length is 5 - 1 = 4,
                    // giving key "PORT" and value "8080"; only the first '=' splits, so "-a=b=c"
                    // gives the value "b=c".
                    int argumentNameLength = arg.IndexOf(ArgumentPostfix, StringComparison.Ordinal) - ArgumentPrefix.Length;
                    // A repeated name, including one that differs only in case, makes
                    // Dictionary.Add throw ArgumentException.
                    commandLineOptions.Add(arg.Substring(ArgumentPrefix.Length, argumentNameLength).ToUpperInvariant(), arg.Substring(argumentNameLength + ArgumentPrefix.Length + ArgumentPostfix.Length));
                }
            }
            return commandLineOptions;
        }

        private T FindArgument<T>(string argumentName, T defaultValue)
        {
            argumentName = argumentName.ToUpperInvariant();

            T result = defaultValue;
            // A name that was never given returns defaultValue without any conversion.
            if (!CommandLineOptions.ContainsKey(argumentName))
            {
                return result;
            }

            try
            {
                if (typeof(T).IsEnum)
                {
                    // Enum values go through Enum.Parse, which here is case-sensitive and also
                    // accepts numeric strings.
                    result = (T) Enum.Parse(typeof(T), CommandLineOptions[argumentName]);
                }
                else
                {
                    // Other types use Convert.ChangeType with the invariant culture, so "1.5"
                    // reads as 1.5 for a double in any locale.
                    result = (T) Convert.ChangeType(CommandLineOptions[argumentName], typeof(T), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                // A value that fails to parse or convert yields the default instead of an
                // exception.
                result = defaultValue;
            }
            return result;
        }

        #region ICommandLineArguments

        T ICommandLineArguments.GetArgumentValue<T>(string argumentName, T defaultValue)
        {
            return FindArgument(argumentName, defaultValue);
        }

        #endregion     
    }
}
