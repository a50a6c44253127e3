using System;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Handler for metadata that is dropped.
    /// </summary>
    public delegate void MetaDataDroppedHandler(object sender, MetaDataDroppedArgs args);

    /// <summary>
    /// Data of metadata that is dropped.
    /// </summary>
    public class MetaDataDroppedArgs : EventArgs
    {
    }
}
