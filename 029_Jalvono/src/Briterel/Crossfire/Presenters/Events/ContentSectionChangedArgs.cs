using System;
using Jalvono.MAX.Common.Data.DocumentContent;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// Handler for content section changes.
    /// </summary>
    public delegate void ContentSectionChangeHandler(object sender, ContentSectionChangedArgs args);

    /// <summary>
    /// Data of a content section change.
    /// </summary>
    public class ContentSectionChangedArgs : EventArgs
    {
    }
}
