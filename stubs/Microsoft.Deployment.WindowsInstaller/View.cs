// Stand-in for the Windows Installer view of Microsoft.Deployment.WindowsInstaller (the real one
// exists only inside msiexec): a query over one table that executes, fetches and accepts
// temporary rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// A select over one table, optionally filtered by "where `Column` = ?".
    /// </summary>
    public sealed class View : IDisposable
    {
        private readonly Table table;
        private readonly int[] columns;
        private readonly int whereColumn;
        private List<object[]> result;
        private int position;

        internal View(Table table, int[] columns, int whereColumn)
        {
            this.table = table;
            this.columns = columns;
            this.whereColumn = whereColumn;
        }

        public void Execute()
        {
            this.Execute(null);
        }

        /// <summary>
        /// Runs the query, the record's first field taking the place of the '?'.
        /// </summary>
        public void Execute(Record parameters)
        {
            IEnumerable<object[]> rows = this.table.Rows.Concat(this.table.TemporaryRows);

            if (this.whereColumn >= 0)
            {
                if (parameters is null || parameters.FieldCount < 1)
                {
                    throw new InstallerException("The query needs a parameter record.");
                }

                string value = Convert.ToString(parameters.GetField(1), CultureInfo.InvariantCulture);
                rows = rows.Where(row => string.Equals(Convert.ToString(row[this.whereColumn], CultureInfo.InvariantCulture), value, StringComparison.Ordinal));
            }

            this.result = rows.ToList();
            this.position = 0;
        }

        /// <summary>
        /// The next row of the executed query, or null after the last one.
        /// </summary>
        public Record Fetch()
        {
            if (this.result is null)
            {
                throw new InstallerException("The view has not been executed.");
            }

            if (this.position >= this.result.Count)
            {
                return null;
            }

            object[] row = this.result[this.position++];
            return new Record(this.columns.Select(column => row[column]).ToArray());
        }

        /// <summary>
        /// Adds the record, whose fields follow the view's columns, to the table as a temporary row.
        /// </summary>
        public void Modify(ViewModifyMode mode, Record record)
        {
            if (mode != ViewModifyMode.InsertTemporary)
            {
                throw new InstallerException($"Modify mode {mode} is not supported.");
            }

            if (record is null || record.FieldCount != this.columns.Length)
            {
                throw new InstallerException($"The record does not match the {this.columns.Length} columns of the view on {this.table.Name}.");
            }

            object[] row = new object[this.table.Columns.Count];

            for (int i = 0; i < this.columns.Length; i++)
            {
                row[this.columns[i]] = record.GetField(i + 1);
            }

            this.table.TemporaryRows.Add(row);
        }

        public void Dispose()
        {
            this.result = null;
        }
    }
}
