/*
 * Declares DynamicallyAccessedMembersAttribute in its framework namespace so code here can mark
 * which members of a type are reached by reflection, as ToBlockingEnumerable does for the public
 * properties of T. The attribute only stores the given member types.
 */
namespace System.Diagnostics.CodeAnalysis;

using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, Inherited = false)]
public sealed class DynamicallyAccessedMembersAttribute : Attribute
{
  public DynamicallyAccessedMembersAttribute(DynamicallyAccessedMemberTypes memberTypes)
  {
    MemberTypes = memberTypes;
  }

  public DynamicallyAccessedMemberTypes MemberTypes { get; }
}
