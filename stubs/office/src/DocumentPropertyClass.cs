// Stand-in for a document property of an Office host program (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class keeps the property
// in memory, in the DocumentPropertiesClass that holds it.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="DocumentProperty"/>.
    /// </summary>
    public class DocumentPropertyClass : DocumentProperty
    {
        /// <summary>
        /// The collection that holds the property.
        /// </summary>
        private readonly DocumentPropertiesClass parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentPropertyClass"/> class.
        /// </summary>
        /// <param name="parent">The collection that holds the property.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the property.</param>
        public DocumentPropertyClass(DocumentPropertiesClass parent, string name, object value)
        {
            this.parent = parent;
            this.Name = name;
            this.Value = value;
        }

        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public object Value { get; set; }

        /// <inheritdoc />
        public void Delete()
        {
            this.parent.Remove(this);
        }
    }
}
