/*
 * Starts the planning service executable as a child process on a loopback port that was free a
 * moment earlier. It then blocks until the first line the service writes says it is listening, and
 * builds the API and log-in base addresses from that port. Dispose ends the process if it is still
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// Runs the planning service stand-in on a free port of 127.0.0.1 for a test.
    /// </summary>
    internal sealed class PlanningServiceProcess : IDisposable
    {
        private readonly Process process;

        public PlanningServiceProcess()
        {
            // Port 0 lets the operating system choose an unused loopback port. The listener is
            // stopped at once so that the port is free for the service to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            this.process = Process.Start(HostProcess.StartInfo("PlanningService.exe", this.Port.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            // Accessing StandardInput only works when it is redirected. Closing it gives the child
            // end-of-input on any read.
            this.process.StandardInput.Close();
            // ReadLine waits for the service's first line and returns null if the output closes
            // first. On failure, ReadToEnd adds everything written to standard error, waiting
            // until that stream closes.
            string line = this.process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                throw new InvalidOperationException("The planning service stand-in did not start: " + line + this.process.StandardError.ReadToEnd());
            }
        }

        public int Port { get; }

        /// <summary>
        /// Both addresses share host and port. The API sits under a versioned path, and the log-in
        /// page sits at the root.
        /// </summary>
        public string ApiUrl => "http://127.0.0.1:" + this.Port + "/api/v1";

        public string LoginUrl => "http://127.0.0.1:" + this.Port + "/";

        /// <summary>
        /// WaitForExit after Kill makes sure the process has ended before its handle is released.
        /// </summary>
        public void Dispose()
        {
            if (!this.process.HasExited)
            {
                this.process.Kill();
                this.process.WaitForExit();
            }

            this.process.Dispose();
        }
    }
}
