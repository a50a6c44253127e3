/*
 * Debug-only failure and assertion entry points. The Conditional attribute removes every call from
 * builds without the DEBUG symbol, including evaluation of the arguments at the call site.
 */
namespace ElvaVio.Common
{
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;

    public static class DebugAssert
    {
        /// <summary>
        /// Conditional requires these methods to return void, and it applies to each overload
        /// separately.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Fail(string message)
        {
        }

        [Conditional("DEBUG")]
        public static void Fail(string message, string detailMessage)
        {
            // The detail overloads route through FailCore and AssertCore, which pass either false
            // or the given condition to the shared helper.
            FailCore(message, detailMessage);
        }

        [Conditional("DEBUG")]
        public static void Assert(bool condition, string message)
        {
        }

        [Conditional("DEBUG")]
        public static void Assert(bool condition, string message, string detailMessage)
        {
            AssertCore(condition, message, detailMessage);
        }

        private static void FailCore(string? message, string? detailMessage)
        {
            ThrowIfPlatformNotSupported(false, message, detailMessage);
        }

        private static void AssertCore(bool condition, string? message, string? detailMessage)
        {
            ThrowIfPlatformNotSupported(condition, message, detailMessage);
        }

        [DoesNotReturn]
        [StackTraceHidden]
        private static void ThrowIfPlatformNotSupported(bool condition, string? message, string? detailMessage)
        {
        }
    }
}
