/*
 * Routes designer events through a hub that handlers register with and unregister from. Each of
 * the five events has a public On method with the same sender and argument types, so code can
 * trigger it without owning the router.
 */
using System;

namespace Briterel.Crossfire.Presenters.Events
{
    public interface IDesignerEventRouter
    {
        /// <summary>
        /// Register and unregister take the same handler object, so pass the instance that was
        /// registered to remove it.
        /// </summary>
        void RegisterEventHandler(IDesignerHandler handler);
        void UnRegisterEventHandler(IDesignerHandler handler);

        event SelectedRegionChangedHandler SelectedRegionChanged;
        void OnSelectedRegionChanged(object sender, SelectedRegionChangedArgs args);

        event SelectionChangedHandler SelectionChanged;
        void OnSelectionChanged(object sender, SelectionChangedArgs args);

        event SelectedSectionChangedHandler SelectedSectionChanged;
        void OnSelectedSectionChanged(object sender, SelectedSectionChangedArgs args);

        event ContentSectionChangeHandler ContentSectionChanged;
        void OnContentSectionChanged(object sender, ContentSectionChangedArgs args);

        event EventHandler BeforeSave;
        void OnBeforeSave(object sender, EventArgs eventArgs);
    }
}
