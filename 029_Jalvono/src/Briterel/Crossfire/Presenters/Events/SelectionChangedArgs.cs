using System;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// Handler for document selection changes.
    /// </summary>
    public delegate void SelectionChangedHandler(object sender, SelectionChangedArgs args);

    /// <summary>
    /// Data of a document selection change.
    /// </summary>
    public class SelectionChangedArgs : EventArgs
    {
    }
}
