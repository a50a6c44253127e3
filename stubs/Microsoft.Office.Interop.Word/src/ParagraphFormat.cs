// Stand-in for the ParagraphFormat interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ParagraphFormatClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The paragraph formatting of a range.
    /// </summary>
    public interface ParagraphFormat
    {
        /// <summary>
        /// Gets or sets whether the paragraphs stay on the page of the next one: -1 (true), 0 (false), or 9999999 when they differ.
        /// </summary>
        int KeepWithNext { get; set; }

        /// <summary>
        /// Gets or sets whether the lines of the paragraphs stay on one page: -1 (true), 0 (false), or 9999999 when they differ.
        /// </summary>
        int KeepTogether { get; set; }
    }
}
