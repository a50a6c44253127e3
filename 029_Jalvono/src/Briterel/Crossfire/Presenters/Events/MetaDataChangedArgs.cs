using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Handler for metadata changes.
    /// </summary>
    public delegate void MetaDataChangedHandler(object sender, MetaDataChangedArgs args);
}
