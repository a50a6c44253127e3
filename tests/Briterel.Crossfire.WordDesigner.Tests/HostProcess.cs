namespace Briterel.Crossfire.WordDesigner.Tests
{
    /// <summary>
    /// Runs the Word host example with the designer add-in.
    /// </summary>
    internal sealed class HostProcess : HostProcessBase
    {
        public HostProcess()
            : base("WordHost.exe")
        {
        }

        public string Run(params string[] commands) => this.Run("designer", commands);
    }
}
