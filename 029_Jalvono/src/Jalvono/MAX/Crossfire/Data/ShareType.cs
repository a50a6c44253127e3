/*
 * Flags enum of share types; Special sets only the sign bit, int.MinValue.
 */
using System;

namespace Jalvono.MAX.Crossfire.Data {
    [Flags]
    public enum ShareType {
        Disk = 0,
        Printer = 1,
        Device = 2,
        IPC = 3,
        Special = -2147483648
    }
}
