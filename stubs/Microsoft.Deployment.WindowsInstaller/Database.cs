// Stand-in for the Windows Installer database of Microsoft.Deployment.WindowsInstaller (the real
// one exists only inside msiexec); its tables come from a plain text table file (see TableFile).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// The tables of the installer package, queried through views.
    /// </summary>
    public sealed class Database
    {
        // The query forms in use: select `A`, `B` from `T`; select * from `T`; and either with
        // "where `C` = ?".
        private static readonly Regex QueryPattern = new Regex(
            @"^\s*select\s+(?<columns>\*|.+?)\s+from\s+`?(?<table>\w+)`?(?:\s+where\s+`?(?<where>\w+)`?\s*=\s*\?)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly List<Table> tables;

        /// <summary>
        /// Opens the table file at path.
        /// </summary>
        public Database(string path)
        {
            this.tables = TableFile.Read(path);
        }

        /// <summary>
        /// The database stays open for as long as it exists.
        /// </summary>
        public bool IsClosed => false;

        public IEnumerable<Table> Tables => this.tables;

        public View OpenView(string query)
        {
            Match match = QueryPattern.Match(query ?? string.Empty);

            if (!match.Success)
            {
                throw new InstallerException($"Unsupported query: {query}");
            }

            Table table = this.tables.FirstOrDefault(t => t.Name == match.Groups["table"].Value)
                ?? throw new InstallerException($"Table {match.Groups["table"].Value} does not exist.");

            int[] columns = match.Groups["columns"].Value == "*"
                ? Enumerable.Range(0, table.Columns.Count).ToArray()
                : match.Groups["columns"].Value.Split(',').Select(column => ColumnIndex(table, column)).ToArray();

            int whereColumn = match.Groups["where"].Success ? ColumnIndex(table, match.Groups["where"].Value) : -1;

            return new View(table, columns, whereColumn);
        }

        private static int ColumnIndex(Table table, string column)
        {
            string name = column.Trim().Trim('`');
            int index = table.Columns.IndexOf(name);

            if (index < 0)
            {
                throw new InstallerException($"Table {table.Name} has no column {name}.");
            }

            return index;
        }
    }
}
