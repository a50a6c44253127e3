using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Provides event data for the <see cref="DataAdapterClientGroup.LogOffStarted"/> event.
    /// </summary>
    /// <remarks>
    /// This class is used to allow subscribers to interact with or cancel the logoff process.
    /// </remarks>
    public class LogOffStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether [cancel].
        /// </summary>
        /// <value>
        ///   <c>true</c> if cancel; otherwise, <c>false</c>.
        /// </value>
        public bool Cancel { get; set; }
    }
}
