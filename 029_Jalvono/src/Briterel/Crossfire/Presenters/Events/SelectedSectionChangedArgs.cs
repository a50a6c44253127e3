using System;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Briterel.Crossfire.Presenters.Events;


namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Handler for selected section changes.
    /// </summary>
    public delegate void SelectedSectionChangedHandler( object sender, SelectedSectionChangedArgs args );

    /// <summary>
    /// Data of a selected section change.
    /// </summary>
    public class SelectedSectionChangedArgs : EventArgs
    {
    }
}
