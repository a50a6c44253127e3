// Stand-in for the _Application interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ApplicationClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The Word application.
    /// </summary>
    public interface _Application
    {
        /// <summary>
        /// Gets the open documents.
        /// </summary>
        Documents Documents { get; }

        /// <summary>
        /// Gets the active document.
        /// </summary>
        Document ActiveDocument { get; }

        /// <summary>
        /// Gets the selection of the active document.
        /// </summary>
        Selection Selection { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the screen is updated.
        /// </summary>
        bool ScreenUpdating { get; set; }

        /// <summary>
        /// Gets the window of the active document.
        /// </summary>
        Window ActiveWindow { get; }

        /// <summary>
        /// Gets the version number of Word, e.g. "16.0".
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets or sets the text of the status bar.
        /// </summary>
        string StatusBar { get; set; }

        /// <summary>
        /// Gets the application settings.
        /// </summary>
        Options Options { get; }

        /// <summary>
        /// Gets or sets which alerts and messages are shown while code runs.
        /// </summary>
        WdAlertLevel DisplayAlerts { get; set; }
    }
}
