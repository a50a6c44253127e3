// Part of the in-memory stand-in for Word (Microsoft.Office.Interop.Word), a host program that
// cannot run here: how an optional argument that was left out is recognized.
using System.Reflection;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Recognizes optional arguments that were left out (<c>null</c> or <see cref="Missing.Value"/>).
    /// </summary>
    internal static class OptionalArgument
    {
        public static bool IsGiven(object argument)
        {
            return argument != null && !(argument is Missing);
        }
    }
}
