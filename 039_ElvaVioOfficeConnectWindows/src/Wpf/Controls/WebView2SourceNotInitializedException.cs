namespace ElvaVio.OfficeConnect.Windows.Wpf.Controls
{
    using System;

    /// <summary>
    /// Thrown when a script is run on a web view whose Source has not been set yet.
    /// </summary>
    [Serializable]
    public class WebView2SourceNotInitializedException : InvalidOperationException
    {
        public WebView2SourceNotInitializedException()
            : base("The web view source has not been initialized.")
        {
        }
    }
}
