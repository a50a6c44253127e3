using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Declares the Win32 functions this assembly calls.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Retrieves a registered handle to the specified event log.
        /// </summary>
        /// <param name="uncServerName">The server to perform the operation on; null for the local computer.</param>
        /// <param name="sourceName">The name of the event source.</param>
        /// <returns>The handle to the event log; invalid on failure.</returns>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeEventLogHandle RegisterEventSource(string uncServerName, string sourceName);

        /// <summary>
        /// Closes the specified event log handle.
        /// </summary>
        /// <param name="hEventLog">The handle returned by <see cref="RegisterEventSource"/>.</param>
        /// <returns><c>true</c> on success.</returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeregisterEventSource(IntPtr hEventLog);

        /// <summary>
        /// Writes an entry at the end of the specified event log.
        /// </summary>
        /// <param name="hEventLog">The handle returned by <see cref="RegisterEventSource"/>.</param>
        /// <param name="wType">The type of event (error, warning or information).</param>
        /// <param name="wCategory">The event category.</param>
        /// <param name="dwEventID">The event identifier.</param>
        /// <param name="lpUserSid">The user security identifier; may be zero.</param>
        /// <param name="wNumStrings">The number of strings in <paramref name="lpStrings"/>.</param>
        /// <param name="dwDataSize">The number of bytes in <paramref name="lpRawData"/>.</param>
        /// <param name="lpStrings">The strings to merge into the message.</param>
        /// <param name="lpRawData">The binary data; may be null.</param>
        /// <returns><c>true</c> on success.</returns>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ReportEvent(SafeEventLogHandle hEventLog, ushort wType, ushort wCategory, uint dwEventID, IntPtr lpUserSid, ushort wNumStrings, uint dwDataSize, string[] lpStrings, byte[] lpRawData);
    }
}
