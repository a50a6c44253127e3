using System.Diagnostics;
using System.IO;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Windows implementation of IFileAction interface that opens the folder of a file in Explorer
    /// with the file selected.
    /// </summary>
    public class OpenExplorerAndSelectFileAction : IFileAction
    {
        /// <summary>
        /// Open the folder of a specified file and select the file.
        /// </summary>
        /// <param name="filePath">Full path of the file to select.</param>
        public void Execute(string filePath)
        {
            Throw.IfNullOrWhiteSpace(filePath, "filePath");

            if (!File.Exists(filePath)) { return; }
            Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
        }
    }
}
