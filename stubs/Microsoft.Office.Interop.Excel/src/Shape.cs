// Stand-in for the Shape, TextFrame and Characters interfaces of the Excel primary interop
// assembly (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; the shape
// of a note is kept with the note in memory. Only the members the code calls are declared.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A drawn shape, such as the box of a note.
    /// </summary>
    public interface Shape
    {
        /// <summary>
        /// Gets the text frame of the shape.
        /// </summary>
        TextFrame TextFrame { get; }
    }

    /// <summary>
    /// The text of a shape.
    /// </summary>
    public interface TextFrame
    {
        /// <summary>
        /// Gets or sets a value indicating whether the shape fits its size to the text.
        /// </summary>
        bool AutoSize { get; set; }

        /// <summary>
        /// Gets characters of the text.
        /// </summary>
        /// <param name="Start">The first character, from 1.</param>
        /// <param name="Length">The number of characters.</param>
        /// <returns>The characters.</returns>
        Characters Characters([Optional] object Start, [Optional] object Length);
    }

    /// <summary>
    /// Characters of the text of a shape.
    /// </summary>
    public interface Characters
    {
        /// <summary>
        /// Gets the font of the characters.
        /// </summary>
        Font Font { get; }
    }
}
