/*
 * Declares the COM collection of document properties; it can be looped over with foreach through
 * the same enumerator marshaler used for command bar controls, and Add creates new entries.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("2DF8D04D-5BFA-101B-BDE5-00AA0044DE52"), TypeIdentifier, DefaultMember("Item")]
    public interface DocumentProperties : System.Collections.IEnumerable
    {
        /// <summary>
        /// LCIDConversion(5) makes the runtime append the caller's locale ID after the five
        /// declared arguments; Type, Value and LinkSource are optional VARIANTs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [LCIDConversion(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        DocumentProperty Add([MarshalAs(UnmanagedType.BStr), In] string Name, [In] bool LinkToContent, [MarshalAs(UnmanagedType.Struct), In, Optional] object Type, [MarshalAs(UnmanagedType.Struct), In, Optional] object Value, [MarshalAs(UnmanagedType.Struct), In, Optional] object LinkSource);
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
