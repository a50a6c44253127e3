using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// Runs the Excel host example with the Planning add-in, as a user at a fresh account would:
    /// its own home folder (registry, application data), the add-in's connection file in place,
    /// the service's addresses as settings, and the typed commands as its input.
    /// </summary>
    internal sealed class HostProcess : IDisposable
    {
        private readonly string home;

        public HostProcess()
        {
            this.home = Path.Combine(Path.GetTempPath(), "excelhost-" + Guid.NewGuid().ToString("N"));
            string configuration = Path.Combine(this.home, ".config", "ElvaVio");
            Directory.CreateDirectory(configuration);
            File.Copy(Path.Combine(BaseDirectory, "planning", "connections.config"), Path.Combine(configuration, "connections.config"));
        }

        public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public static ProcessStartInfo StartInfo(string program, string arguments)
        {
            bool mono = Type.GetType("Mono.Runtime") != null;
            return new ProcessStartInfo(mono ? "mono" : Path.Combine(BaseDirectory, program), mono ? "\"" + Path.Combine(BaseDirectory, program) + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = BaseDirectory,
            };
        }

        /// <summary>
        /// Writes a file into the user's home folder and returns its path.
        /// </summary>
        public string WriteFile(string name, string text)
        {
            string path = Path.Combine(this.home, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Runs the host over the service with the typed commands and returns what it showed.
        /// </summary>
        public string Run(PlanningServiceProcess service, params string[] commands)
        {
            ProcessStartInfo startInfo = StartInfo("ExcelHost.exe", "planning --setting PlanningApiBaseUrl=" + service.ApiUrl + " --setting PlanningLoginUrl=" + service.LoginUrl);
            startInfo.EnvironmentVariables["HOME"] = this.home;
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(startInfo))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> errors = process.StandardError.ReadToEndAsync();
                foreach (string command in commands)
                {
                    process.StandardInput.WriteLine(command);
                }

                process.StandardInput.Close();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("The host did not finish: " + output.Result);
                }

                return output.Result + errors.Result;
            }
        }

        public void Dispose()
        {
            Directory.Delete(this.home, true);
        }
    }
}
