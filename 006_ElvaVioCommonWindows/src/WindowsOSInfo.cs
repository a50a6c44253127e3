using System;
using Microsoft.Win32;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Describes the operating system the process runs on: its product name and edition as the
    /// registry records them, its bitness and its version.
    /// </summary>
    public class WindowsOSInfo
    {
        private const string CurrentVersionKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsOSInfo"/> class, reading the product
        /// name and edition from the registry; where the registry holds none, the platform name
        /// and an empty edition are used.
        /// </summary>
        public WindowsOSInfo()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(CurrentVersionKeyPath))
            {
                this.Name = key?.GetValue("ProductName") as string ?? Environment.OSVersion.Platform.ToString();
                this.Edition = key?.GetValue("EditionID") as string ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the bitness of the operating system (64 or 32).
        /// </summary>
        public static int Bits => Environment.Is64BitOperatingSystem ? 64 : 32;

        /// <summary>
        /// Gets the operating system's version number.
        /// </summary>
        public static string VersionString => Environment.OSVersion.Version.ToString();

        /// <summary>
        /// Gets the product name of the operating system.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the edition of the operating system.
        /// </summary>
        public string Edition { get; }
    }
}
