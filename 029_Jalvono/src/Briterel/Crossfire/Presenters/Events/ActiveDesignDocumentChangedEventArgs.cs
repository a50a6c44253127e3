/*
 * Declares the kinds of active design document change and the handler delegate for them. The event
 * args class carries no data, so subscribers learn nothing from it beyond the fact that a change
 * happened.
 */
using System;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;

namespace Briterel.Crossfire.Presenters.Events {
    /// <summary>
    /// Values start at 1, so the default value 0 matches no named change type.
    /// </summary>
    public enum ActiveDesignDocumentChangedChangeType {
        New = 0x01,
        Open = 0x02,
        Close = 0x03,
        SaveNewFolio = 0x04
    }

    public delegate void ActiveDesignDocumentChangedHandler( Object sender, ActiveDesignDocumentChangedEventArgs args );

    /// <summary>
    /// Data of an active design document change.
    /// </summary>
    public class ActiveDesignDocumentChangedEventArgs : EventArgs
    {
    }
}
