using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Represents a safe wrapper around a Windows event log handle.
    /// </summary>
    /// <seealso cref="Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid"/>
    internal sealed class SafeEventLogHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SafeEventLogHandle"/> class.
        /// </summary>
        internal SafeEventLogHandle()
            : base(true)
        {
        }


        /// <summary>
        /// Registers the specified event source.
        /// </summary>
        /// <param name="sourceName">Name of the source.</param>
        /// <returns>The safe event log handle.</returns>
        public static SafeEventLogHandle RegisterEventSource(string sourceName) => NativeMethods.RegisterEventSource(null, sourceName);


        /// <summary>
        /// When overridden in a derived class, executes the code required to free the handle.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if the handle is successfully released; otherwise, if an error occurs or the handle is invalid, <see langword="false" />.
        /// </returns>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle() => NativeMethods.DeregisterEventSource(this.handle);
    }
}
