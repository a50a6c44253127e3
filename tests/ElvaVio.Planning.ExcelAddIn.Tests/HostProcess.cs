using System.IO;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// Runs the Excel host example with the Planning add-in: the add-in's connection file in place
    /// and the service's addresses as settings.
    /// </summary>
    internal sealed class HostProcess : HostProcessBase
    {
        public HostProcess()
            : base("ExcelHost.exe")
        {
            string configuration = Path.Combine(this.HomeDirectory, ".config", "ElvaVio");
            Directory.CreateDirectory(configuration);
            File.Copy(Path.Combine(BaseDirectory, "planning", "connections.config"), Path.Combine(configuration, "connections.config"));
        }

        /// <summary>
        /// Writes a file into the user's home folder and returns its path.
        /// </summary>
        public string WriteFile(string name, string text)
        {
            string path = Path.Combine(this.HomeDirectory, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Runs the host over the service with the typed commands and returns what it showed.
        /// </summary>
        public string Run(PlanningServiceProcess service, params string[] commands)
        {
            return this.Run("planning --setting PlanningApiBaseUrl=" + service.ApiUrl + " --setting PlanningLoginUrl=" + service.LoginUrl, commands);
        }
    }
}
