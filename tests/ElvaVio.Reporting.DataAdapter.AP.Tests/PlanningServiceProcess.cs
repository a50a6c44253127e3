using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ElvaVio.Reporting.DataAdapter.AP.Tests
{
    /// <summary>
    /// Runs the planning service stand-in on a free port of 127.0.0.1 for the tests of a class, on
    /// its model with the Office Connect permission given to the planner, as the adapter asks for it.
    /// </summary>
    public sealed class PlanningServiceProcess : IDisposable
    {
        private readonly Process process;
        private readonly string model;

        public PlanningServiceProcess()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string model = this.model = Path.Combine(Path.GetTempPath(), "planning-model-" + port + ".xml");
            File.WriteAllText(model, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.xml")).Replace("permissions=\"SHT\"", "permissions=\"SHT,OFFICE_CONNECT\""));
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlanningService.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            this.process = Process.Start(new ProcessStartInfo(mono ? "mono" : program, (mono ? "\"" + program + "\" " : string.Empty) + port + " \"" + model + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            });
            this.process.StandardInput.Close();
            string line = this.process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                throw new InvalidOperationException("The planning service stand-in did not start: " + line + this.process.StandardError.ReadToEnd());
            }

            this.ApiUrl = new Uri("http://127.0.0.1:" + port + "/api/v1");
        }

        public Uri ApiUrl { get; }

        public void Dispose()
        {
            if (!this.process.HasExited)
            {
                this.process.Kill();
                this.process.WaitForExit();
            }

            this.process.Dispose();
            File.Delete(this.model);
        }
    }
}
