using System;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// Handler for selected region changes.
    /// </summary>
    public delegate void SelectedRegionChangedHandler(object sender, SelectedRegionChangedArgs args);

    /// <summary>
    /// Data of a selected region change.
    /// </summary>
    public class SelectedRegionChangedArgs : EventArgs
    {
    }
}
