/*
 * Starts the update launcher executable as a separate process from a temporary copy of its files
 * and checks its exit code and standard output. Arguments come from UpdateParameters.ToArray
 * joined with spaces, and the package is served by PackageServer, a local HTTP listener on a free
 * loopback port. RunLauncher copies the launcher with its config and two libraries, starts it
 * (through mono when running on Mono) and can put a tools folder first on PATH, so that scripts
 * named msiexec.exe and application are found in place of real programs. The installer test runs
 * only on Mono because those scripts are shell scripts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ElvaVio.OfficeConnect.Windows.ProductUpdate;
using Xunit;

namespace ElvaVio.OfficeConnect.Windows.UpdateLauncher.Tests
{
    /// <summary>
    /// Starts the update launcher the way the product's updater does: from a temporary folder holding the
    /// launcher's files, with the arguments that <see cref="UpdateParameters.ToArray"/> builds.
    /// </summary>
    public class UpdateLauncherTests
    {
        private const string LauncherFileName = "ElvaVio.OfficeConnect.Windows.UpdateLauncher.exe";

        /// <summary>
        /// The Mono.Runtime type exists only under the Mono runtime, so a non-null lookup means the
        /// tests run on Mono.
        /// </summary>
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        [Fact]
        public void GoodArgumentsDownloadThePackageFromTheUpdateLocationAndStartTheInstaller()
        {
            // The package path is relative to /updates/, the prefix the server listens on, and the
            // four bytes are served verbatim as the package body.
            using (var server = new PackageServer("packages/OfficeConnect.msi", new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }))
            {
                // As the product's updater builds them; an automated caller adds quiet mode.
                var parameters = new UpdateParameters
                {
                    ApplicationName = "Office Connect",
                    InstallationUrl = new Uri(server.UpdateLocation, new Uri("packages/OfficeConnect.msi", UriKind.Relative)),
                    AssemblyFolderPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar),
                    QuietMode = true,
                };

                // The launcher receives everything as one command line and must parse the switches
                // back out of it.
                var result = RunLauncher(string.Join(" ", parameters.ToArray()));

                Assert.Equal(0, result.Key);
                Assert.Contains("Downloading the update for Office Connect from " + parameters.InstallationUrl + "...", result.Value);
                Assert.Contains("Installing the update for Office Connect...", result.Value);
                // Exactly one request, for the package under /updates/, so the launcher fetches
                // nothing else from the server.
                Assert.Equal(new[] { "/updates/packages/OfficeConnect.msi" }, server.RequestedPaths);
                if (IsMono)
                {
                    // There is no Windows Installer here: starting msiexec fails.
                    Assert.Contains("An unexpected error occurred: ", result.Value);
                }
            }
        }

        [Theory]
        [InlineData(0, "The update for Office Connect is installed.")]
        [InlineData(1602, "The update for Office Connect could not be installed. Windows Installer exit code: {0}.")]
        public void TheInstallerRunsOnTheDownloadedPackageAndTheApplicationStartsAgainWhateverItsExitCode(int exitCode, string message)
        {
            // On Windows this case returns at once and passes without running the launcher.
            if (!IsMono)
            {
                // The stand-in installer below is a shell script.
                return;
            }

            // The space in the folder name checks that the launcher quotes the paths it passes on.
            var tools = Path.Combine(Path.GetTempPath(), "Update Tools " + Guid.NewGuid());
            Directory.CreateDirectory(tools);
            try
            {
                // msiexec and the application to start again record their arguments, one a line.
                var script = "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done > \"$0.args\"\nexit " + exitCode + "\n";
                // The same script is written under both names; since $0 is the script's own path,
                // each one writes its arguments to a file named after itself plus .args.
                foreach (var name in new[] { "msiexec.exe", "application" })
                {
                    File.WriteAllText(Path.Combine(tools, name), script);
                }

                // WaitForExit ensures both scripts are executable before the launcher can try to
                // start them.
                Process.Start("chmod", "+x \"" + tools + "/msiexec.exe\" \"" + tools + "/application\"").WaitForExit();

                using (var server = new PackageServer("OfficeConnect.msi", new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }))
                {
                    var parameters = new UpdateParameters
                    {
                        ApplicationName = "Office Connect",
                        InstallationUrl = new Uri(server.UpdateLocation, "OfficeConnect.msi"),
                        AssemblyFolderPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar),
                        LaunchApplicationPath = Path.Combine(tools, "application"),
                        QuietMode = true,
                    };
                    // One argument contains a space, so the check below shows it arrives as a
                    // single argument rather than two.
                    parameters.SetLaunchApplicationParameters(new[] { "/open", "Q1 Report.xlsx" });

                    // With exit code 1602 the script exits with 1602 & 0xFF, which is 66, so the
                    // expected message below is formatted with 66.
                    var result = RunLauncher(string.Join(" ", parameters.ToArray()), tools);

                    // Exit codes are 8 bits wide here.
                    Assert.Contains(string.Format(message, exitCode & 0xFF), result.Value);
                    // msiexec.exe.args holds one argument a line, expected in the order /i, the
                    // package path and /quiet.
                    var installerArguments = File.ReadAllLines(Path.Combine(tools, "msiexec.exe.args"));
                    Assert.Equal("/i", installerArguments[0]);
                    Assert.Equal("OfficeConnect.msi", Path.GetFileName(installerArguments[1]));
                    Assert.Equal("/quiet", installerArguments[2]);
                    // The package path msiexec received must be gone after the installer returns,
                    // so the launcher deletes its download.
                    Assert.False(File.Exists(installerArguments[1]), "The downloaded package is left behind.");
                    // The launcher does not wait for the application it starts.
                    var applicationArguments = Path.Combine(tools, "application.args");
                    // Polls up to 100 times at 100 ms, about ten seconds, because the application
                    // is started without being waited for.
                    for (var wait = 0; wait < 100 && !File.Exists(applicationArguments); wait++)
                    {
                        Thread.Sleep(100);
                    }

                    Assert.Equal(new[] { "/open", "Q1 Report.xlsx" }, File.ReadAllLines(applicationArguments));
                }
            }
            finally
            {
                // The tools folder is removed even when an assertion above fails.
                Directory.Delete(tools, true);
            }
        }

        /// <summary>
        /// One case each for an invalid URL, a missing required argument and an unknown switch.
        /// </summary>
        [Theory]
        [InlineData("/installationUrl:not-a-url /assemblyFolderPath:product", "The value is not a valid absolute URL. Parameter name: installationUrl")]
        [InlineData("/installationUrl:http://127.0.0.1/updates/packages/OfficeConnect.msi", "The argument is required. Parameter name: assemblyFolderPath")]
        [InlineData("/installationUrl:http://127.0.0.1/p.msi /assemblyFolderPath:product /restart", "The argument is not recognized. Parameter name: /restart")]
        public void BadArgumentsArePrintedAndReturnOne(string arguments, string message)
        {
            var result = RunLauncher(arguments);

            // Exit code 1 marks rejected arguments, as opposed to 0 after a download.
            Assert.Equal(1, result.Key);
            // The message is printed with the exception's full type name in front, and the
            // parameter name follows the message.
            Assert.Contains(typeof(UpdaterArgumentException).FullName + ": " + message, result.Value);
            // A rejected command line must stop the launcher before it tries to download anything.
            Assert.DoesNotContain("Downloading", result.Value);
        }

        /// <summary>
        /// Returns the launcher's exit code as Key and all of its standard output as Value.
        /// </summary>
        private static KeyValuePair<int, string> RunLauncher(string arguments, string toolsFolder = null)
        {
            // The launcher runs from a folder of its own, with a space in its path.
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Each run gets its own folder, with a space in its path, so the launcher is tested
            // from a path that needs quoting.
            var launcherFolder = Path.Combine(Path.GetTempPath(), "Update Launcher " + Guid.NewGuid());
            Directory.CreateDirectory(launcherFolder);
            try
            {
                // File.Copy throws if any of the four files is missing from the test's output
                // folder, so a missing dependency fails here rather than inside the launcher.
                foreach (var fileName in new[] { LauncherFileName, LauncherFileName + ".config", "ElvaVio.OfficeConnect.Windows.ProductUpdate.dll", "ElvaVio.Common.dll" })
                {
                    File.Copy(Path.Combine(baseDirectory, fileName), Path.Combine(launcherFolder, fileName));
                }

                var launcherPath = Path.Combine(launcherFolder, LauncherFileName);
                // Under Mono the launcher's path goes to mono as the first, quoted argument,
                // followed by the launcher's own arguments.
                var startInfo = new ProcessStartInfo
                {
                    FileName = IsMono ? "mono" : launcherPath,
                    Arguments = IsMono ? "\"" + launcherPath + "\" " + arguments : arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                if (toolsFolder != null)
                {
                    // Putting the tools folder first on PATH makes the launcher find the scripts
                    // before any real program of the same name.
                    startInfo.EnvironmentVariables["PATH"] = toolsFolder + Path.PathSeparator + startInfo.EnvironmentVariables["PATH"];
                }

                using (var process = Process.Start(startInfo))
                {
                    // Reading all output before WaitForExit keeps the launcher from blocking on a
                    // full output pipe; ReadToEnd returns once the process closes its output.
                    var output = process.StandardOutput.ReadToEnd();
                    // Waits for at most 60 seconds, and a launcher that is still running fails the
                    // test.
                    Assert.True(process.WaitForExit(60000), "The launcher did not exit.");
                    return new KeyValuePair<int, string>(process.ExitCode, output);
                }
            }
            finally
            {
                // The copied launcher folder is deleted whether or not the run succeeded.
                Directory.Delete(launcherFolder, true);
            }
        }

        /// <summary>
        /// Serves one installation package over HTTP on 127.0.0.1 and records the requested paths.
        /// </summary>
        private sealed class PackageServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Thread thread;
            private readonly List<string> requestedPaths = new List<string>();

            public PackageServer(string packagePath, byte[] package)
            {
                // Binding to port 0 lets the system pick a free loopback port, which is read and
                // then released for the HttpListener to use.
                var portListener = new TcpListener(IPAddress.Loopback, 0);
                portListener.Start();
                var port = ((IPEndPoint)portListener.LocalEndpoint).Port;
                portListener.Stop();

                this.UpdateLocation = new Uri("http://127.0.0.1:" + port + "/updates/");
                this.listener.Prefixes.Add(this.UpdateLocation.AbsoluteUri);
                this.listener.Start();
                // A background thread does not keep the test process alive if Dispose is never
                // reached.
                this.thread = new Thread(() => this.Serve("/updates/" + packagePath, package)) { IsBackground = true };
                this.thread.Start();
            }

            public Uri UpdateLocation { get; }

            public string[] RequestedPaths
            {
                get
                {
                    // The list is shared with the serving thread, so reads take the same lock and
                    // return a copy.
                    lock (this.requestedPaths)
                    {
                        return this.requestedPaths.ToArray();
                    }
                }
            }

            public void Dispose()
            {
                // Closing the listener makes the blocked GetContext on the serving thread throw,
                // which ends the loop through the filtered catch below.
                this.listener.Close();
            }

            private void Serve(string packagePath, byte[] package)
            {
                try
                {
                    while (true)
                    {
                        // Blocks until the next request arrives, so the loop handles one request
                        // at a time.
                        var context = this.listener.GetContext();
                        lock (this.requestedPaths)
                        {
                            // Every path is recorded before it is matched, including requests that
                            // get 404.
                            this.requestedPaths.Add(context.Request.Url.AbsolutePath);
                        }

                        // packagePath already carries the /updates/ prefix, so it is compared with
                        // the full absolute path.
                        if (context.Request.Url.AbsolutePath == packagePath)
                        {
                            context.Response.ContentLength64 = package.Length;
                            context.Response.OutputStream.Write(package, 0, package.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }

                        // Closing the response sends it, with the package body or the 404 status.
                        context.Response.Close();
                    }
                }
                catch (Exception) when (!this.listener.IsListening)
                {
                    // The server was closed.
                }
            }
        }
    }
}
