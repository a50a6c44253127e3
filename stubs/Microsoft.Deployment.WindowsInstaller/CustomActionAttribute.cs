// Stand-in for the Windows Installer custom action marker of Microsoft.Deployment.WindowsInstaller
// (the real one exists only inside msiexec).
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Marks a public static method taking a <see cref="Session"/> as a custom action that the
    /// host may call by the method's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class CustomActionAttribute : Attribute
    {
    }
}
