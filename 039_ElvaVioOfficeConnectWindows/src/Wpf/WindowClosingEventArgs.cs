namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;

    /// <summary>
    /// Asks the view to close its window. CanClose is false when the view model refuses to
    /// close; when true, the window closes with a positive dialog result.
    /// </summary>
    public class WindowClosingEventArgs : EventArgs
    {
        public static WindowClosingEventArgs True => new WindowClosingEventArgs(true);

        public static WindowClosingEventArgs False => new WindowClosingEventArgs(false);

        public WindowClosingEventArgs(bool canClose)
        {
            this.CanClose = canClose;
        }

        public bool CanClose { get; }
    }
}
