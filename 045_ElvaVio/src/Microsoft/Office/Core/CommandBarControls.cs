/*
 * Declares the COM collection of command bar controls returned by CommandBar.Controls; the custom
 * marshaler on GetEnumerator wraps the COM enumerator as a .NET IEnumerator, so callers can loop
 * over the controls with foreach.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("000C0306-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("Item")]
    public interface CommandBarControls : _IMsoDispObj, System.Collections.IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
