using System.Diagnostics;
using System.IO;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Windows implementation of IFileAction interface.
    /// </summary>
    public class StartFileAction : IFileAction
    {
        /// <summary>
        /// Execute a specified file.
        /// </summary>
        /// <param name="filePath">Full path of the file to execute.</param>
        public void Execute(string filePath)
        {
            Throw.IfNullOrWhiteSpace(filePath, "filePath");

            // A missing file is ignored without error; directories also fail File.Exists and are
            // skipped.
            if (!File.Exists(filePath)) { return; }
            // Process.Start with a path opens the file through the shell's associated program.
            Process.Start(filePath);
        }
    }
}
