// Stand-in for the WdStoryType enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The stories of a document.
    /// </summary>
    public enum WdStoryType
    {
        /// <summary>
        /// The main text.
        /// </summary>
        wdMainTextStory = 1,
    }
}
