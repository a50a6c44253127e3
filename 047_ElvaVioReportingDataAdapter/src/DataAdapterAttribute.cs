using System;
using System.ComponentModel.Composition;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Defines a data adapter.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DataAdapterAttribute : ExportAttribute, IDataAdapterIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterAttribute"/> class.
        /// </summary>
        /// <param name="id">The data adapter ID.</param>
        /// <param name="name">The display name for the data adapter.</param>
        public DataAdapterAttribute(int id, string name)
        : base(typeof(DataAdapter))
        {
            // The name is required, while the ID is not checked here; uniqueness of IDs is what
            // lets lookup by ID with Single succeed.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(name));
            }

            // Id and Name are exposed as metadata through IDataAdapterIdentity, which is how
            // exports are filtered by ID.
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }
    }
}
