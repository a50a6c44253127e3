// Stand-in for the WdProtectionType enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The kinds of document protection.
    /// </summary>
    public enum WdProtectionType
    {
        /// <summary>
        /// The document is not protected.
        /// </summary>
        wdNoProtection = -1,

        /// <summary>
        /// Only the editable ranges (those with an editor) can be changed.
        /// </summary>
        wdAllowOnlyReading = 3,
    }
}
