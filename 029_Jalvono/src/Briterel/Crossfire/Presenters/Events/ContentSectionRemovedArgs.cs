using System;
using Jalvono.MAX.Common.Data.DocumentContent;

namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Handler for content section removal.
    /// </summary>
    public delegate void ContentSectionRemovedHandler(object sender, ContentSectionRemovedArgs args);

    /// <summary>
    /// Data of a content section removal.
    /// </summary>
    public class ContentSectionRemovedArgs : EventArgs
    {
    }
}
