namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// Runs the Excel host example with the Reporting add-in.
    /// </summary>
    internal sealed class HostProcess : HostProcessBase
    {
        public HostProcess()
            : base("ExcelHost.exe")
        {
        }

        public string Run(params string[] commands) => this.Run("reporting", commands);
    }
}
