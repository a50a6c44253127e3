// Stand-in for the Interior interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; InteriorClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The fill of the cells of a range.
    /// </summary>
    public interface Interior
    {
        /// <summary>
        /// Gets or sets the fill colour, as an OLE colour.
        /// </summary>
        dynamic Color { get; set; }
    

        /// <summary>
        /// Gets or sets the color of the fill as an index into the palette.
        /// </summary>
        dynamic ColorIndex { get; set; }
    }
}
