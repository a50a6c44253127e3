// Stand-in for the Name interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; NameClass is the
// in-memory implementation.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A defined name.
    /// </summary>
    public interface Name
    {
        /// <summary>
        /// Gets the name; a sheet-scoped name is prefixed with its sheet's name and '!'.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the formula the name refers to, such as <c>=Sheet1!$A$1:$B$2</c>.
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Gets the range the name refers to.
        /// </summary>
        Range RefersToRange { get; }

        /// <summary>
        /// Deletes the name.
        /// </summary>
        void Delete();
    }
}
