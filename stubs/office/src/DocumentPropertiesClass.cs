// Stand-in for the document property collection of an Office host program (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class keeps the
// properties of one document in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="DocumentProperties"/>. Its members are public so that late-bound
    /// (dynamic) callers reach them, as they reach the host's through its dispatch interface.
    /// </summary>
    public class DocumentPropertiesClass : DocumentProperties
    {
        /// <summary>
        /// The properties, in the order they were added.
        /// </summary>
        private readonly List<DocumentProperty> properties = new List<DocumentProperty>();

        /// <inheritdoc />
        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            // A string-typed property keeps the text of its value, as the host converts it.
            object value = Type is MsoDocProperties type && type == MsoDocProperties.msoPropertyTypeString && !(Value is Missing)
                ? Convert.ToString(Value, CultureInfo.CurrentCulture)
                : Value;
            DocumentProperty property = new DocumentPropertyClass(this, Name, value);
            this.properties.Add(property);
            return property;
        }

        /// <inheritdoc />
        /// <inheritdoc />
        public DocumentProperty this[object Index]
        {
            get
            {
                DocumentProperty property = Index is string name
                    ? this.properties.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    : Convert.ToInt32(Index, CultureInfo.InvariantCulture) is int number && number >= 1 && number <= this.properties.Count ? this.properties[number - 1] : null;

                // Office fails with E_FAIL for a property that has no value (such as the save time
                // of a workbook never saved).
                return property ?? throw new System.Runtime.InteropServices.COMException("Unspecified error", unchecked((int)0x80004005));
            }
        }

        /// <inheritdoc />
        public int Count => this.properties.Count;

        public IEnumerator GetEnumerator()
        {
            // A copy is enumerated, so that a property can be deleted while the collection is read.
            return this.properties.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Removes the provided property from the collection.
        /// </summary>
        /// <param name="property">The property to remove.</param>
        internal void Remove(DocumentProperty property)
        {
            this.properties.Remove(property);
        }
    }
}
