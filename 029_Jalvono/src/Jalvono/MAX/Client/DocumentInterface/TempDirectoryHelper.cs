using System.IO;

namespace Jalvono.MAX.Client.DocumentInterface
{
    /// <summary>
    /// Finds the folder for temporary files.
    /// </summary>
    public static class TempDirectoryHelper
    {
        /// <summary>
        /// Returns the temporary folder of the current user.
        /// </summary>
        public static string GetTempDirectory()
        {
            return Path.GetTempPath();
        }
    }
}
