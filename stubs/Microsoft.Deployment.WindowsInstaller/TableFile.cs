// Part of the stand-in for the Windows Installer database of Microsoft.Deployment.WindowsInstaller
// (the real database is an .msi file that only msiexec opens): reads the tables from a plain text
// table file instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Reads a table file. Each table starts with a line "[Name]", followed by a line of column
    /// names and then one line per row, the cells separated by '|'. An empty cell is null. A
    /// column whose name ends in ":stream" holds file names, relative to the table file, whose
    /// bytes become the cell. Blank lines and lines starting with '#' are skipped.
    /// </summary>
    internal static class TableFile
    {
        private const string StreamSuffix = ":stream";

        public static List<Table> Read(string path)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            List<Table> tables = new List<Table>();
            Table table = null;
            string tableName = null;
            bool[] streamColumns = null;
            int lineNumber = 0;

            foreach (string rawLine in File.ReadAllLines(path))
            {
                lineNumber++;
                string line = rawLine.Trim();

                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    table = null;
                    tableName = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                string[] cells = line.Split('|').Select(cell => cell.Trim()).ToArray();

                if (tableName is null)
                {
                    throw new InstallerException($"{path}({lineNumber}): a row comes before any [Table] line.");
                }

                if (table is null)
                {
                    // The line after "[Name]" gives the column names.
                    streamColumns = cells.Select(cell => cell.EndsWith(StreamSuffix, StringComparison.Ordinal)).ToArray();
                    string[] columns = cells.Select(cell => cell.EndsWith(StreamSuffix, StringComparison.Ordinal) ? cell.Substring(0, cell.Length - StreamSuffix.Length) : cell).ToArray();
                    table = new Table(tableName, columns);
                    tables.Add(table);
                    continue;
                }

                if (cells.Length != table.Columns.Count)
                {
                    throw new InstallerException($"{path}({lineNumber}): {cells.Length} cells where table {table.Name} has {table.Columns.Count} columns.");
                }

                object[] row = new object[cells.Length];

                for (int i = 0; i < cells.Length; i++)
                {
                    if (cells[i].Length == 0)
                    {
                        continue;
                    }

                    row[i] = streamColumns[i] ? (object)File.ReadAllBytes(Path.Combine(folder, cells[i])) : cells[i];
                }

                table.Rows.Add(row);
            }

            return tables;
        }
    }
}
