/*
 * Declares the Office command bar COM interface for interop; TypeIdentifier lets the runtime treat
 * it as equivalent to the interface with the same Guid in the Office type library, so the Guid and
 * DispIds must match it exactly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("000C0304-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface CommandBar : _IMsoOleAccDispObj
    {
        [DispId(1610874883)]
        CommandBarControls Controls { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1610874883)] get; }
        /// <summary>
        /// Each search argument is passed as a VARIANT and may be omitted.
        /// </summary>
        [DispId(1610874887)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        CommandBarControl FindControl([MarshalAs(UnmanagedType.Struct), In, Optional] object Type, [MarshalAs(UnmanagedType.Struct), In, Optional] object Id, [MarshalAs(UnmanagedType.Struct), In, Optional] object Tag, [MarshalAs(UnmanagedType.Struct), In, Optional] object Visible, [MarshalAs(UnmanagedType.Struct), In, Optional] object Recursive);
    }
}
