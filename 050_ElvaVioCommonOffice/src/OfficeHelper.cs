using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ElvaVio.Common.Office
{
    /// <summary>
    /// Finds what is installed of Office: the version of the executable that runs the add-in, the
    /// Office applications' executables and the update channel.
    /// </summary>
    public static class OfficeHelper
    {
        /// <summary>
        /// The major file version of the oldest supported Office executable (Office 2013).
        /// </summary>
        private const int MinimumSupportedMajorVersion = 15;

        private const string AppPathsKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        private const string ClickToRunConfigurationKeyName = @"SOFTWARE\Microsoft\Office\ClickToRun\Configuration";

        private static readonly Lazy<OfficeStatus> executableVersion = new Lazy<OfficeStatus>(GetExecutableVersion);

        /// <summary>
        /// Gets the status of the executable that runs the add-in, from its file version.
        /// </summary>
        public static OfficeStatus ExecutableVersion => executableVersion.Value;

        /// <summary>
        /// Gets what is found of the executable of the given Office application, through its App Paths registration.
        /// </summary>
        /// <param name="appType">The Office application.</param>
        /// <returns>The application's identifier and bitness; the identifier is <c>null</c> when the executable is not found.</returns>
        public static OfficeApplicationInfo GetApplicationInfo(OfficeAppType appType)
        {
            string path = GetExecutablePath(appType);
            if (path == null || !File.Exists(path))
            {
                return new OfficeApplicationInfo(null, false);
            }

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(path);
            return new OfficeApplicationInfo(appType + " " + versionInfo.FileVersion, Is64BitExecutable(path));
        }

        /// <summary>
        /// Finds the update channel of the Click-to-Run Office installation.
        /// </summary>
        /// <returns>The channel, or <c>null</c> when none is registered.</returns>
        public static string FindChannel()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ClickToRunConfigurationKeyName))
            {
                return (key?.GetValue("UpdateChannel") ?? key?.GetValue("CDNBaseUrl")) as string;
            }
        }

        private static OfficeStatus GetExecutableVersion()
        {
            string path = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return OfficeStatus.NotInstalled;
            }

            // An executable without a version resource (a runtime hosting the add-in) is not
            // known to be too old.
            int majorVersion = FileVersionInfo.GetVersionInfo(path).FileMajorPart;
            return majorVersion > 0 && majorVersion < MinimumSupportedMajorVersion ? OfficeStatus.Unsupported : OfficeStatus.Supported;
        }

        private static string GetExecutablePath(OfficeAppType appType)
        {
            string executableName;
            switch (appType)
            {
                case OfficeAppType.Excel:
                    executableName = "excel.exe";
                    break;
                case OfficeAppType.Word:
                    executableName = "winword.exe";
                    break;
                default:
                    executableName = "powerpnt.exe";
                    break;
            }

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppPathsKeyName + executableName))
            {
                return key?.GetValue(null) as string;
            }
        }

        /// <summary>
        /// Reads the machine type from the executable's PE header.
        /// </summary>
        private static bool Is64BitExecutable(string path)
        {
            const ushort Amd64Machine = 0x8664;
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
                int peHeaderOffset = reader.ReadInt32();
                reader.BaseStream.Seek(peHeaderOffset + 4, SeekOrigin.Begin);
                return reader.ReadUInt16() == Amd64Machine;
            }
        }
    }
}
