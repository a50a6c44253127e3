namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler emit init-only setters and records on .NET Framework; internal so it does
    /// not clash with other assemblies.
    /// </summary>
    internal static class IsExternalInit
    {
    }
}
