/*
 * Declares two internal attribute types under the platform namespaces Microsoft.CodeAnalysis and
 * System.Runtime.CompilerServices, so that code expecting them by these exact names finds them in
 * this assembly.
 */
namespace Microsoft.CodeAnalysis
{
    using System;

    /// <summary>Indicates that a type has been added in order to simulate a compiler-generated type.</summary> 
    #pragma warning disable CA1050 // Declare types in namespaces
    internal sealed class EmbeddedAttribute : System.Attribute { }
    #pragma warning restore CA1050 // Declare types in namespaces
}


namespace System.Runtime.CompilerServices
{
    // Can be applied once per module and is not inherited. Version keeps the integer passed to the
    // constructor.
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    #pragma warning disable CA1050 // Declare types in namespaces
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    #pragma warning restore CA1050 // Declare types in namespaces
    {
        public RefSafetyRulesAttribute(int version) => Version = version;

        public readonly int Version;
    }
}
