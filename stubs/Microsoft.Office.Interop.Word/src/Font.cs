// Stand-in for the Font interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; FontClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The character formatting of a range.
    /// </summary>
    public interface Font
    {
        /// <summary>
        /// Gets or sets whether the text is hidden: 1 (true) when all of it is, 0 (false) otherwise.
        /// </summary>
        int Hidden { get; set; }
    }
}
