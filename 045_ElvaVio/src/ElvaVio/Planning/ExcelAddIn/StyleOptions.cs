/*
 * Bit flags for style handling; combine IncludeDefaults and GroupStyle with OR.
 */
using System;

namespace ElvaVio.Planning.ExcelAddIn
{
    [Flags]
    internal enum StyleOptions
    {
        None = 0x0,
        IncludeDefaults = 0x1,
        GroupStyle = 0x2
    }
}
