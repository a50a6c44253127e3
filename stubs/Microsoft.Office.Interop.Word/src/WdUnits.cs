// Stand-in for the WdUnits enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The units a range or selection moves by.
    /// </summary>
    public enum WdUnits
    {
        /// <summary>
        /// One character.
        /// </summary>
        wdCharacter = 1,
        /// <summary>
        /// One word.
        /// </summary>
        wdWord = 2,
    }
}
