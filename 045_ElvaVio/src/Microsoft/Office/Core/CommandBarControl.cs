/*
 * Declares the COM interface for one command bar control, exposing its read-write Enabled flag and
 * read-only Id; calls go straight to Office through the runtime, so the DispIds must match the
 * type library.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("000C0308-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface CommandBarControl : _IMsoOleAccDispObj
    {
        [DispId(1610874890)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1610874890)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1610874890)] set; }
        [DispId(1610874899)]
        int Id { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1610874899)] get; }
    }
}
