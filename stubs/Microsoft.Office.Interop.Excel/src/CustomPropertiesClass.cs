// Stand-in for the custom properties of an Excel worksheet (Microsoft.Office.Interop.Excel). Excel
// is a host program and cannot run here; this class keeps a worksheet's properties in memory.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="CustomProperties"/>.
    /// </summary>
    public class CustomPropertiesClass : CustomProperties
    {
        private readonly List<CustomProperty> properties = new List<CustomProperty>();

        /// <inheritdoc />
        public CustomProperty Add(string Name, object Value)
        {
            var property = new CustomPropertyClass(Name, Value, p => this.properties.Remove(p));
            this.properties.Add(property);
            return property;
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.properties.ToArray().GetEnumerator();
        }
    }
}
