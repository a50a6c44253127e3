using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using VersionAndRevision = ElvaVio.Common.Constants.AuditVersionAndRevision;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides general utility methods.
    /// </summary>
    public static class GeneralUtility
    {
        /// <summary>
        /// Creates an object and executes the action on it.
        /// The object is disposed only if the action fails.
        /// </summary>
        /// <typeparam name="T">IDisposable object type.</typeparam>
        /// <param name="execute">Action to execute.</param>
        public static T SafeDisposableExecute<T>(Action<T> execute)
            where T : class, IDisposable, new()
        {
            // The created object goes to the caller, who then owns its disposal.
            return SafeDisposableExecute(execute, () => new T());
        }

        /// <summary>
        /// Creates an object and executes the action on it.
        /// The object is disposed only if the action fails.
        /// </summary>
        /// <typeparam name="T">IDisposable object type.</typeparam>
        /// <param name="execute">Action to execute.</param>
        /// <param name="createObject">Function to create the object to dispose.</param>
        public static T SafeDisposableExecute<T>(Action<T> execute, Func<T> createObject)
            where T : class, IDisposable
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            if (createObject == null)
            {
                throw new ArgumentNullException("createObject");
            }

            T target = null;
            T result = null;
            try
            {
                // If createObject itself throws, target is still null and nothing is disposed.
                target = createObject();
                execute(target);
                // Clearing target after the result is captured stops the finally block from
                // disposing the object being returned.
                result = target;

                // To avoid disposal when no exception occurred.
                target = null;
            }
            finally
            {
                if (target != null)
                {
                    target.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Tries to dispose the given object.
        /// It doesn't throw if the object is already disposed.
        /// </summary>
        /// <param name="target">Target to dispose.</param>
        public static void TryDispose(this IDisposable target)
        {
            target.TryDispose(false);
        }

        /// <summary>
        /// Tries to dispose the given object.
        /// It only throws if the object is already disposed and throwException is true.
        /// </summary>
        /// <param name="target">Target to dispose.</param>
        /// <param name="throwException">Whether to throw exception for ObjectDisposedException.</param>
        public static void TryDispose(this IDisposable target, bool throwException)
        {
            if (target == null)
            {
                return;
            }

            try
            {
                // Only ObjectDisposedException is handled; any other exception from Dispose always
                // propagates.
                target.Dispose();
            }
            catch (ObjectDisposedException)
            {
                if (throwException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Combines hash code.
        /// </summary>
        /// <param name="hash">Hash.</param>
        /// <param name="hash2">Hash to combine with.</param>
        /// <returns>Combined hash.</returns>
        public static int CombineHashCodes(int hash, int hash2)
        {
            // This computes hash * 33 XOR hash2 with unchecked wrap-around; for example (1, 2)
            // gives 33 ^ 2 = 35.
            return (((hash << 5) + hash) ^ hash2);
        }

        /// <summary>
        /// Combines hash code of the given items.
        /// Please note that the hashes are combined in the order of provided items.
        /// </summary>
        /// <param name="items">Items whose hashcode to combine.</param>
        /// <returns>Combined hash.</returns>
        public static int CombineHashCodes(params object[] items)
        {
            return CombineHashCodes<object>(items);
        }

        /// <summary>
        /// Combines hash code of the given items.
        /// Please note that the hashes are combined in the order of provided items.
        /// </summary>
        /// <param name="items">Items whose hashcode to combine.</param>
        /// <returns>Combined hash.</returns>
        public static int CombineHashCodes<T>(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // An empty sequence gives 0, and a null item adds 0, so null items still change the
            // result through the shift.
            int hash = 0;
            foreach (var item in items)
            {
                hash = CombineHashCodes(hash, (item?.GetHashCode() ?? 0));
            }

            return hash;
        }

        /// <summary>
        /// Creates a deterministic unique identifier for a given set of items.
        /// Please note that the identifier is generated in the order of provided items.
        /// </summary>
        /// <param name="items">Items to be used to create the identifier.</param>
        public static long CreateDeterministicUniqueIdentifier(IEnumerable<long> items)
        {
            // Prime number is important to get good performance (it does avoids a lot more collisions).
            const ulong Multiplier = 3074457345618258799;
            const ulong Summation = 3074457345618258791;
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Ulong arithmetic wraps around on overflow unless checked arithmetic is enabled, and
            // that wrap is relied on here; an empty sequence returns the Summation constant.
            ulong result = Summation;
            foreach (long index in items)
            {
                // A negative long converts to its two's complement bit pattern, so negative values
                // take part without throwing.
                result += (ulong)index;
                result *= Multiplier;
            }

            // It's just a bit representation so it is supported
            return (long)result;
        }

        /// <summary>
        /// Creates a deterministic unique identifier for a given set of items.
        /// Please note that the identifier is generated in the order of provided items.
        /// </summary>
        /// <param name="items">Items to be used to create the identifier.</param>
        public static long CreateDeterministicUniqueIdentifier(params object[] items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Get hashcodes for each item and then create the deterministic identifier.
            // More or less similar to CombineHashCodes<T> method.
            return CreateDeterministicUniqueIdentifier(items.Select(i => (long)i.GetHashCode()));
        }

        /// <summary>
        /// Checks to make sure given value is not null.
        /// </summary>
        /// <typeparam name="T">Type of the input parameter to check for null.</typeparam>
        /// <param name="value">Input value to check for null.</param>
        /// <param name="parameterName">Name of the parameter which is to be checked for null.</param>
        /// <returns>Parameter of original argument type.</returns>
        public static T CheckNotNull<T>([ValidatedNotNull] this T value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            return value;
        }

        /// <summary>
        /// Checks to make sure given collection is not null and has one or more element.
        /// </summary>
        /// <typeparam name="T">Type of the items of input list which is to be checked for null and empty.</typeparam>
        /// <param name="value">Input list which is to be checked for null and empty.</param>
        /// <param name="parameterName">Name of the parameter which is to be checked for null and empty.</param>
        /// <returns>Parameter of original argument type.</returns>
        public static IEnumerable<T> CheckNotNullOrEmpty<T>([ValidatedNotNull] IEnumerable<T> value, string parameterName)
        {
            // IsNullOrEmpty is called as an extension, so a null value reaches the check instead
            // of failing first.
            if (value.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", parameterName);
            }

            return value;
        }

        /// <summary>
        /// Performs the given action and unhides the file at the given location if it is hidden
        /// before executing the action.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="execute">Action to execute.</param>
        public static void UnhideFileBeforeExecute(string filePath, Action execute)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Value can't be null or empty.", "filePath");
            }
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            // A missing or non-hidden file still runs the action, just without any attribute
            // change.
            if (File.Exists(filePath))
            {
                FileAttributes fileAttributes = File.GetAttributes(filePath);
                if (fileAttributes.HasFlag(FileAttributes.Hidden))
                {
                    // Only the Hidden flag is cleared; the other attributes are kept.
                    File.SetAttributes(filePath, fileAttributes & ~FileAttributes.Hidden);
                    try
                    {
                        execute();
                    }
                    finally
                    {
                        // The Hidden flag is put back even when the action throws, by OR-ing it
                        // onto the attributes read before the change.
                        File.SetAttributes(filePath, fileAttributes | FileAttributes.Hidden);
                    }

                    return;
                }
            }

            execute();
        }

        /// <summary>
        /// Gets the file version of this assembly, as stamped by the build.
        /// </summary>
        /// <returns>The file version, e.g. "2025.209.1214.3837".</returns>
        public static string GetExecutingAssemblyFileVersion()
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Gets the current application version
        /// </summary>
        /// <param name="includeRevisionId">Is revision required.</param>
        /// <returns>Current application version.</returns>
        public static string GetApplicationVersion(bool includeRevisionId)
        {
            string result = VersionAndRevision.Version;
            // The revision is added only when it is requested and not empty; for example "2.1
            // (abc)".
            if (includeRevisionId && !string.IsNullOrEmpty(VersionAndRevision.Revision))
            {
                return $"{result} ({VersionAndRevision.Revision})";
            }

            return result;
        }
    }
}
