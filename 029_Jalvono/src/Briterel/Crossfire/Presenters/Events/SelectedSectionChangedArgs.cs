using Jalvono.MAX.Client.DocumentInterface.DocumentModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Briterel.Crossfire.Presenters.Events;

using IContentSection = Jalvono.MAX.Common.DataModel.DocumentContent.IContentSection;

namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Handler for selected section changes. This file aliases IContentSection to the DataModel
    /// type to choose between types with the same name.
    /// </summary>
    public delegate void SelectedSectionChangedHandler( object sender, SelectedSectionChangedArgs args );
}
