using System;
using Jalvono.MAX.Common.Data.DocumentContent;

namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Handler for content section updates.
    /// </summary>
    public delegate void ContentSectionUpdatedHandler(object sender, ContentSectionUpdatedArgs args);

    /// <summary>
    /// Data of a content section update.
    /// </summary>
    public class ContentSectionUpdatedArgs : EventArgs
    {
    }
}
