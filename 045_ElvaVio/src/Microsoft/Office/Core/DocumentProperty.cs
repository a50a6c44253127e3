/*
 * Declares the COM interface for one document property as a string name and a VARIANT value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("2DF8D04E-5BFA-101B-BDE5-00AA0044DE52"), TypeIdentifier, DefaultMember("Value")]
    public interface DocumentProperty
    {
        [DispId(3)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(0)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
        /// <summary>
        /// DispId(0) together with DefaultMember marks Value as the default member;
        /// LCIDConversion(0) on each accessor passes the locale ID as the first unmanaged argument.
        /// </summary>
        [DispId(0)]
        object Value { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(0)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(0)] [param: MarshalAs(UnmanagedType.Struct), In] set; }
    }
}
