/*
 * Defines three internal attributes, each of which keeps the int or byte arguments given to its
 * constructor in public readonly fields and has no other behavior.
 */
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute(int i)
			=> Version = i;
	}

	#nullable enable
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
	internal sealed class NullableContextAttribute : Attribute
	{
		public readonly byte Flag;

		public NullableContextAttribute ( byte b ) => Flag = b;
	}

	#nullable enable
	[AttributeUsage(
		AttributeTargets.Class |
		AttributeTargets.Property |
		AttributeTargets.Field |
		AttributeTargets.Event |
		AttributeTargets.Parameter |
		AttributeTargets.ReturnValue |
		AttributeTargets.GenericParameter,
		AllowMultiple = false,
		Inherited = false
	)]
	internal sealed class NullableAttribute : Attribute
	{
		public readonly byte[] NullableFlags;
		/// <summary>
		/// Wraps the single flag in a one-element array so both constructors expose the same
		/// NullableFlags shape; for example, flag 1 gives the array {1}.
		/// </summary>
		public NullableAttribute(byte flag)
		{
			NullableFlags = new byte[] { flag };
		}

		public NullableAttribute(byte[] flags)
		{
			// Stores the caller's array reference without copying, so later changes to that array
			// show through NullableFlags.
			NullableFlags = flags;
		}
	}
}
