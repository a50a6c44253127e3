using System;
using Jalvono.MAX.Common.Data.DocumentContent;

namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Handler for navigation between content sections.
    /// </summary>
    public delegate void NavigateContentSectionChangeHandler(object sender, NavigateContentSectionChangedArgs args);

    /// <summary>
    /// Data of a navigation between content sections.
    /// </summary>
    public class NavigateContentSectionChangedArgs : EventArgs
    {
    }
}
