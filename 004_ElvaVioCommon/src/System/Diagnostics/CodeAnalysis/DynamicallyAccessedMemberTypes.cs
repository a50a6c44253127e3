namespace System.Diagnostics.CodeAnalysis;

using System;

/// <summary>
/// Member kinds named by <see cref="DynamicallyAccessedMembersAttribute"/>; defined here because
/// .NET Framework does not have it. Like the attribute, it is only recorded.
/// </summary>
[Flags]
public enum DynamicallyAccessedMemberTypes
{
  PublicConstructors = 0x0003,
  PublicMethods = 0x0008,
  PublicFields = 0x0020,
  PublicProperties = 0x0200,
  PublicEvents = 0x0800,
  Interfaces = 0x2000
}
