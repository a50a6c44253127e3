// Stand-in for the Options interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; OptionsClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The application settings of Word.
    /// </summary>
    public interface Options
    {
        /// <summary>
        /// Gets or sets a value indicating whether Word repaginates documents in the background.
        /// </summary>
        bool Pagination { get; set; }
    }
}
