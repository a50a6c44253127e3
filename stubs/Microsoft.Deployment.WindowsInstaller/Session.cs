// Stand-in for the Windows Installer session of Microsoft.Deployment.WindowsInstaller (the real
// one exists only inside msiexec): properties, Format, the log and the database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// The running install as a custom action sees it.
    /// </summary>
    public sealed class Session
    {
        private static readonly Regex PropertyReference = new Regex(@"\[(?<name>[^\[\]]+)\]");

        private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<string> log = new List<string>();

        /// <summary>
        /// Starts a session on the database; its properties start as the rows of its Property
        /// table, when it has one.
        /// </summary>
        public Session(Database database)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));

            foreach (Table table in database.Tables)
            {
                if (table.Name == "Property")
                {
                    foreach (object[] row in table.Rows)
                    {
                        this[Convert.ToString(row[0], CultureInfo.InvariantCulture)] = Convert.ToString(row[1], CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public Database Database { get; }

        /// <summary>
        /// The properties that are set, by name.
        /// </summary>
        public IReadOnlyDictionary<string, string> Properties => this.properties;

        /// <summary>
        /// The log's messages in the order they were written.
        /// </summary>
        public IReadOnlyList<string> LogMessages => this.log;

        /// <summary>
        /// A property's value; an unset property reads as an empty string, and setting an empty
        /// value or null removes it.
        /// </summary>
        public string this[string property]
        {
            get => this.properties.TryGetValue(property, out string value) ? value : string.Empty;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.properties.Remove(property);
                }
                else
                {
                    this.properties[property] = value;
                }
            }
        }

        /// <summary>
        /// Replaces each [PROPERTY] in format with the property's value.
        /// </summary>
        public string Format(string format)
        {
            return PropertyReference.Replace(format ?? string.Empty, match => this[match.Groups["name"].Value]);
        }

        public void Log(string msg)
        {
            this.log.Add(msg);
        }

        public void Log(string format, params object[] args)
        {
            this.Log(string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
