// Stand-in for the Font interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. The code only names
// the type (in a using alias); it calls no member, so none is declared and nothing implements it.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The character formatting of a range.
    /// </summary>
    public interface Font
    {
    }
}
