// Stand-in for the parameterized properties of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel), such as Worksheet.Range[...] and Range.Address[...]. Excel is a
// host program and cannot run here, and C# cannot declare a parameterized property: the stand-in
// interfaces declare such a property as an IndexedProperty (for the Name[...] form) beside a
// get_Name(...) method (for the accessor form), and both reach the same code.
using System;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A read-only parameterized property: its indexer hands the arguments to the owner's accessor.
    /// </summary>
    /// <typeparam name="T">The type of the property value.</typeparam>
    public sealed class IndexedProperty<T>
    {
        /// <summary>
        /// The owner's accessor; it gets the arguments as they were given.
        /// </summary>
        private readonly Func<object[], T> getter;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexedProperty{T}"/> class.
        /// </summary>
        /// <param name="getter">The owner's accessor.</param>
        public IndexedProperty(Func<object[], T> getter)
        {
            this.getter = getter ?? throw new ArgumentNullException(nameof(getter));
        }

        /// <summary>
        /// Gets the value of the property for the provided arguments; arguments left out are missing.
        /// </summary>
        /// <param name="arguments">The arguments, in the order of the accessor's parameters.</param>
        /// <returns>The value.</returns>
        public T this[params object[] arguments] => this.getter(arguments ?? new object[] { null });

        /// <summary>
        /// Gets the argument at the provided position, or <see cref="Type.Missing"/> when it was left out.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <param name="index">The zero-based position.</param>
        /// <returns>The argument.</returns>
        internal static object Argument(object[] arguments, int index)
        {
            return index < arguments.Length ? arguments[index] : Type.Missing;
        }
    }
}
