// Stand-in for a table of the Windows Installer database of Microsoft.Deployment.WindowsInstaller
// (the real database exists only inside msiexec): named columns and rows of values.
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// One table of the database: its column names, the rows read from the table file, and the
    /// temporary rows that views added while the session ran.
    /// </summary>
    public sealed class Table
    {
        internal Table(string name, string[] columns)
        {
            Name = name;
            Columns = columns;
        }

        public string Name { get; }

        public IList<string> Columns { get; }

        public IList<object[]> Rows { get; } = new List<object[]>();

        public IList<object[]> TemporaryRows { get; } = new List<object[]>();
    }
}
