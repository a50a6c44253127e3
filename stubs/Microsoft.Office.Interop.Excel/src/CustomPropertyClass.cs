// Stand-in for a custom property of an Excel worksheet (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this class keeps the property in memory.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="CustomProperty"/>.
    /// </summary>
    public class CustomPropertyClass : CustomProperty
    {
        private readonly System.Action<CustomPropertyClass> remove;

        internal CustomPropertyClass(string name, object value, System.Action<CustomPropertyClass> remove)
        {
            this.remove = remove;
            this.Name = name;
            this.Value = value;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public dynamic Value { get; set; }

        /// <inheritdoc />
        public void Delete()
        {
            this.remove(this);
        }
    }
}
