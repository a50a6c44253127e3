// Stand-in for the WdContentControlType enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The kinds of content controls.
    /// </summary>
    public enum WdContentControlType
    {
        /// <summary>
        /// A control that holds formatted text, tables and other controls.
        /// </summary>
        wdContentControlRichText = 0,
    }
}
