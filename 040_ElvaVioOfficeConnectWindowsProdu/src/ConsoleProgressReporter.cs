using System;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    /// <summary>
    /// Writes the progress of an update to the console, so that an automated caller can read it.
    /// </summary>
    /// <remarks>
    /// The reporter lives in the launcher's application domain and is called from the update domain.
    /// </remarks>
    public class ConsoleProgressReporter : MarshalByRefObject, IProgress<string>
    {
        /// <summary>
        /// Writes a progress message as a line of the console.
        /// </summary>
        /// <param name="value">The progress message.</param>
        public void Report(string value)
        {
            Console.WriteLine(value);
        }

        /// <summary>
        /// Keeps the reporter reachable from the update domain for as long as the update runs.
        /// </summary>
        /// <returns><c>null</c>, for an unlimited lifetime.</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
