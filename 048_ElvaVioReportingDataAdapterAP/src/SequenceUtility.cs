using System.Threading;

namespace ElvaVio.Reporting.DataAdapter.AP;

/// <summary>Utility class to generate unique sequence numbers.</summary>
internal static class SequenceUtility
{
    /// <summary>
    /// Shared across all callers for the life of the process.
    /// </summary>
    private static long counter;

    /// <summary>Returns a unique sequence number.</summary>
    /// <returns>A unique sequence number (long).</returns>
    public static long GetUniqueSequence()
    {
        // Atomic increment keeps numbers distinct across threads; the first value returned is 1.
        return Interlocked.Increment(ref SequenceUtility.counter);
    }
}
