using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Runs a host example (the Excel or the Word host) with an add-in, as a user at a fresh account
/// would: its own home folder (registry, application data, temporary files) and the typed commands
/// as its input. Shared by the host test projects.
/// </summary>
internal abstract class HostProcessBase : IDisposable
{
    private readonly string program;

    protected HostProcessBase(string program)
    {
        this.program = program;
        this.HomeDirectory = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(program).ToLowerInvariant() + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(this.HomeDirectory);
    }

    public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Gets the user's home folder, where a test may put the files the user opens.
    /// </summary>
    public string HomeDirectory { get; }

    /// <summary>
    /// Gets how to start a program beside the tests, under Mono where the tests run in it.
    /// </summary>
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

    public void Dispose()
    {
        Directory.Delete(this.HomeDirectory, true);
    }

    /// <summary>
    /// Runs the host with its arguments and the typed commands and returns what it showed.
    /// </summary>
    protected string Run(string arguments, string[] commands)
    {
        ProcessStartInfo startInfo = StartInfo(this.program, arguments);
        startInfo.EnvironmentVariables["HOME"] = this.HomeDirectory;
        startInfo.EnvironmentVariables["TMPDIR"] = this.HomeDirectory;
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
}
