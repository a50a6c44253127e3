/*
 * Stratum states; Invisible and Selectable reuse the Unavailable and Available values.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    internal enum StratumState
    {
        Unavailable,
        Locked,
        Available,
        Invisible = Unavailable,
        Selectable = Available
    }
}
