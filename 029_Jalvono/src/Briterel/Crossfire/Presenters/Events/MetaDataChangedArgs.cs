using Jalvono.MAX.Client.DocumentInterface.Data;
using System;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Handler for metadata changes.
    /// </summary>
    public delegate void MetaDataChangedHandler(object sender, MetaDataChangedArgs args);

    /// <summary>
    /// Data of a metadata change.
    /// </summary>
    public class MetaDataChangedArgs : EventArgs
    {
        public MetaDataChangedArgs(TemplateRegion region)
        {
            this.Region = region;
        }

        /// <summary>
        /// The region whose metadata changed.
        /// </summary>
        public TemplateRegion Region { get; }
    }
}
