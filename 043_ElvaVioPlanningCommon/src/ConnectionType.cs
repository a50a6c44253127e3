/*
 * Enumerates two connection kinds, planning and financials, visible only within this assembly.
 */
namespace ElvaVio.Planning.Common
{
    /// <summary>Connection type</summary>
    internal enum ConnectionType
    {
        Planning,
        Financials
    }
}
