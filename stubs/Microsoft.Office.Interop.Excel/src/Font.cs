// Stand-in for the Font interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; FontClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The font of the cells of a range.
    /// </summary>
    public interface Font
    {
        /// <summary>
        /// Gets or sets a value indicating whether the font is bold.
        /// </summary>
        dynamic Bold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the font is italic.
        /// </summary>
        dynamic Italic { get; set; }

        /// <summary>
        /// Gets or sets the colour of the font, as an OLE colour.
        /// </summary>
        dynamic Color { get; set; }

        /// <summary>
        /// Gets or sets the size of the font, in points.
        /// </summary>
        dynamic Size { get; set; }
    

        /// <summary>
        /// Gets or sets the color of the font as an index into the palette.
        /// </summary>
        dynamic ColorIndex { get; set; }
    }
}
