/*
 * Declares an empty internal sealed attribute type with no members.
 */
namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : global::System.Attribute
	{
	}
}
