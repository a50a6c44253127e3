namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.IO;

    /// <summary>
    /// Builds paths for new files.
    /// </summary>
    internal static class PathUtility
    {
        /// <summary>
        /// Gets the path of a new, not yet existing file with the given extension in the temp folder.
        /// </summary>
        /// <param name="extension">The extension, with its dot.</param>
        /// <returns>The full path.</returns>
        public static string GetNewTempFilePath(string extension)
        {
            return GetNewTempFilePath(Path.GetTempPath(), extension);
        }

        /// <summary>
        /// Gets the path of a new, not yet existing file with the given extension in the given folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="extension">The extension, with its dot.</param>
        /// <returns>The full path.</returns>
        public static string GetNewTempFilePath(string folder, string extension)
        {
            string path;
            do
            {
                path = Path.Combine(folder, Guid.NewGuid().ToString("N") + extension);
            }
            while (File.Exists(path));

            return path;
        }
    }
}
