// Stand-in for the CustomProperty interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here;
// CustomPropertyClass is the in-memory implementation.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A custom property of a worksheet.
    /// </summary>
    public interface CustomProperty
    {
        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        dynamic Value { get; set; }

        /// <summary>
        /// Deletes the property.
        /// </summary>
        void Delete();
    }
}
