// Stand-in for the WdRowAlignment enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. The code names no
// member: it keeps a value and sets it back.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The alignment of table rows.
    /// </summary>
    public enum WdRowAlignment
    {
    }
}
