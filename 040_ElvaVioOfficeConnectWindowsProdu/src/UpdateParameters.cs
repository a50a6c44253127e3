using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    /// <summary>
    /// Parameters of a product update, handed from the product to the update launcher on its command line.
    /// </summary>
    [Serializable]
    public class UpdateParameters
    {
        private const string ApplicationNameArgument = "applicationName";
        private const string InstallationUrlArgument = "installationUrl";
        private const string AssemblyFolderPathArgument = "assemblyFolderPath";
        private const string LaunchApplicationPathArgument = "launchApplicationPath";
        private const string LaunchApplicationParameterArgument = "launchApplicationParameter";
        private const string QuietArgument = "quiet";

        private string[] launchApplicationParameters = new string[0];

        /// <summary>
        /// Gets or sets the name of the application being updated.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the location of the installation package.
        /// </summary>
        public Uri InstallationUrl { get; set; }

        /// <summary>
        /// Gets or sets the folder holding the product's assemblies, including the update library.
        /// </summary>
        public string AssemblyFolderPath { get; set; }

        /// <summary>
        /// Gets or sets the path of the application to start once the update is installed, if any.
        /// </summary>
        public string LaunchApplicationPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the update runs without user interface.
        /// </summary>
        public bool QuietMode { get; set; }

        /// <summary>
        /// Gets the parameters of the application to start once the update is installed.
        /// </summary>
        /// <returns>A copy of the parameters.</returns>
        public string[] GetLaunchApplicationParameters()
        {
            return (string[])launchApplicationParameters.Clone();
        }

        /// <summary>
        /// Sets the parameters of the application to start once the update is installed.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void SetLaunchApplicationParameters(string[] parameters)
        {
            launchApplicationParameters = parameters == null ? new string[0] : (string[])parameters.Clone();
        }

        /// <summary>
        /// Builds the command line arguments that <see cref="FromArray"/> reads back; each one is quoted as needed.
        /// </summary>
        /// <returns>The arguments.</returns>
        public string[] ToArray()
        {
            var result = new List<string>();
            AddArgument(result, ApplicationNameArgument, ApplicationName);
            AddArgument(result, InstallationUrlArgument, InstallationUrl?.AbsoluteUri);
            AddArgument(result, AssemblyFolderPathArgument, AssemblyFolderPath);
            AddArgument(result, LaunchApplicationPathArgument, LaunchApplicationPath);
            foreach (var parameter in launchApplicationParameters)
            {
                AddArgument(result, LaunchApplicationParameterArgument, parameter);
            }

            if (QuietMode)
            {
                result.Add("/" + QuietArgument);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Reads the parameters from the launcher's command line arguments.
        /// </summary>
        /// <param name="args">Arguments in the form <c>/name:value</c>, or <c>/quiet</c>.</param>
        /// <returns>The parameters.</returns>
        /// <exception cref="UpdaterArgumentException">An argument is unknown, missing or not valid.</exception>
        public static UpdateParameters FromArray(string[] args)
        {
            var result = new UpdateParameters();
            var launchParameters = new List<string>();
            foreach (var arg in args)
            {
                if (string.Equals(arg, "/" + QuietArgument, StringComparison.OrdinalIgnoreCase))
                {
                    result.QuietMode = true;
                    continue;
                }

                var separator = arg.IndexOf(':');
                if (!arg.StartsWith("/", StringComparison.Ordinal) || separator < 0)
                {
                    throw new UpdaterArgumentException("The argument is not recognized.", arg);
                }

                var name = arg.Substring(1, separator - 1);
                var value = arg.Substring(separator + 1);
                if (name.Equals(ApplicationNameArgument, StringComparison.OrdinalIgnoreCase))
                {
                    result.ApplicationName = value;
                }
                else if (name.Equals(InstallationUrlArgument, StringComparison.OrdinalIgnoreCase))
                {
                    Uri url;
                    if (!Uri.TryCreate(value, UriKind.Absolute, out url))
                    {
                        throw new UpdaterArgumentException("The value is not a valid absolute URL.", InstallationUrlArgument);
                    }

                    result.InstallationUrl = url;
                }
                else if (name.Equals(AssemblyFolderPathArgument, StringComparison.OrdinalIgnoreCase))
                {
                    result.AssemblyFolderPath = value;
                }
                else if (name.Equals(LaunchApplicationPathArgument, StringComparison.OrdinalIgnoreCase))
                {
                    result.LaunchApplicationPath = value;
                }
                else if (name.Equals(LaunchApplicationParameterArgument, StringComparison.OrdinalIgnoreCase))
                {
                    launchParameters.Add(value);
                }
                else
                {
                    throw new UpdaterArgumentException("The argument is not recognized.", arg);
                }
            }

            if (result.InstallationUrl == null)
            {
                throw new UpdaterArgumentException("The argument is required.", InstallationUrlArgument);
            }

            if (string.IsNullOrEmpty(result.AssemblyFolderPath))
            {
                throw new UpdaterArgumentException("The argument is required.", AssemblyFolderPathArgument);
            }

            result.SetLaunchApplicationParameters(launchParameters.ToArray());
            return result;
        }

        /// <summary>
        /// Quotes a command line argument so that it is read back as one argument with the same text.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <returns>The argument, quoted if it holds white space or quotes.</returns>
        internal static string QuoteArgument(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return argument;
            }

            var builder = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var character in argument)
            {
                if (character == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes are doubled only where a quote follows them.
                builder.Append('\\', character == '"' ? (backslashes * 2) + 1 : backslashes);
                builder.Append(character);
                backslashes = 0;
            }

            builder.Append('\\', backslashes * 2);
            return builder.Append('"').ToString();
        }

        private static void AddArgument(List<string> arguments, string name, string value)
        {
            if (value != null)
            {
                arguments.Add(QuoteArgument(string.Format(CultureInfo.InvariantCulture, "/{0}:{1}", name, value)));
            }
        }
    }
}
