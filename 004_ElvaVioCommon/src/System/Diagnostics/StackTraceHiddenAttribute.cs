/*
 * Declares the parameterless StackTraceHidden marker attribute, which DebugAssert applies to its
 * shared helper.
 */
namespace System.Diagnostics;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
public sealed class StackTraceHiddenAttribute : Attribute
{
  public StackTraceHiddenAttribute()
  {
  }
}
