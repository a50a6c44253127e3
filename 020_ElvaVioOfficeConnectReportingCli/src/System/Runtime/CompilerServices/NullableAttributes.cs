/*
 * Defines internal, sealed attribute classes that cannot be applied twice to one target or
 * inherited, each carrying data in public readonly fields set only by its constructor.
 * NullableAttribute holds a byte array, NullableContextAttribute a single byte,
 * RefSafetyRulesAttribute an int version, and EmbeddedAttribute carries no data.
 */
using System;

namespace System.Runtime.CompilerServices
{
#pragma warning disable IDE1006 // Naming Styles
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false
    )]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single byte in a one-element array, so both constructors expose their flags
        /// through the same array field.
        /// </summary>
        public NullableAttribute(byte l)
        {
            NullableFlags = new byte[] { l };
        }

        /// <summary>
        /// Stores the given array itself without copying it, so later changes the caller makes to
        /// that array show through NullableFlags.
        /// </summary>
        public NullableAttribute(byte[] l)
        {
            NullableFlags = l;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface |
        AttributeTargets.Delegate,
        AllowMultiple = false,
        Inherited = false
    )]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte l)
        {
            Flag = l;
        }
    }

    [AttributeUsage(
        AttributeTargets.Module,
        AllowMultiple = false,
        Inherited = false
    )]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int l)
        {
            Version = l;
        }
    }
#pragma warning restore IDE1006 // Naming Styles
}
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
