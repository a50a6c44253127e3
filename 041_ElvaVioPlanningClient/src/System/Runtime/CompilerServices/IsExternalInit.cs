namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler emit init-only setters on .NET Framework, which does not define this type.
    /// </summary>
    internal static class IsExternalInit
    {
    }
}
