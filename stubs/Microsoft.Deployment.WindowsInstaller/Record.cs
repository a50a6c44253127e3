// Stand-in for the Windows Installer record of Microsoft.Deployment.WindowsInstaller (the real one
// exists only inside msiexec): a row of fields numbered from 1.
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// A row of fields, numbered from 1, as fetched from a view or handed to one.
    /// </summary>
    public sealed class Record : IDisposable
    {
        private readonly object[] fields;

        public Record(params object[] fields)
        {
            this.fields = fields ?? new object[0];
        }

        internal int FieldCount => this.fields.Length;

        /// <summary>
        /// The field's value as a string; a null field gives an empty string.
        /// </summary>
        public string GetString(int field)
        {
            object value = this.GetField(field);

            if (value is byte[])
            {
                throw new InstallerException($"Field {field} holds a stream, not a string.");
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Writes the stream held in the field to the file at filePath.
        /// </summary>
        public void GetStream(int field, string filePath)
        {
            if (!(this.GetField(field) is byte[] data))
            {
                throw new InstallerException($"Field {field} holds no stream.");
            }

            File.WriteAllBytes(filePath, data);
        }

        public void Dispose()
        {
        }

        internal object GetField(int field)
        {
            if (field < 1 || field > this.fields.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(field));
            }

            return this.fields[field - 1];
        }
    }
}
