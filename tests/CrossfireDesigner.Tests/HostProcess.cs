using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// Runs the Excel host example with the Reporting add-in, as a user at a fresh account would:
    /// its own home folder (registry, application data) and the typed commands as its input.
    /// </summary>
    internal sealed class HostProcess : IDisposable
    {
        private readonly string home;

        public HostProcess()
        {
            this.home = Path.Combine(Path.GetTempPath(), "excelhost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.home);
        }

        public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Gets the user's home folder, where a test may put the files the user opens.
        /// </summary>
        public string HomeDirectory => this.home;

        /// <summary>
        /// Runs the host with the typed commands and returns what it showed.
        /// </summary>
        public string Run(params string[] commands)
        {
            bool mono = Type.GetType("Mono.Runtime") != null;
            string program = Path.Combine(BaseDirectory, "ExcelHost.exe");
            var startInfo = new ProcessStartInfo(mono ? "mono" : program, mono ? "\"" + program + "\" reporting" : "reporting")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = BaseDirectory,
            };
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
