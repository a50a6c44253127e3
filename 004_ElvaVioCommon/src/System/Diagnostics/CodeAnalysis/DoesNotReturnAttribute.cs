namespace System.Diagnostics.CodeAnalysis;

using System;

/// <summary>
/// Marks a method that never returns normally; defined here because .NET Framework does not have
/// it. Internal so it does not clash with other assemblies.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = false)]
internal sealed class DoesNotReturnAttribute : Attribute
{
}
