/*
 * Carries the old and new data instance of a pending switch, both required non-null; a handler can
 * set Cancel to ask that the switch be stopped.
 */
using System;

using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public sealed class DataInstanceChangingEventArgs : EventArgs
    {
        public DataInstance OldDataInstance { get; }
        public DataInstance NewDataInstance { get; }
        public bool Cancel { get; set; }

        public DataInstanceChangingEventArgs(DataInstance oldDataInstance, DataInstance newDataInstance)
        {
            OldDataInstance = oldDataInstance ?? throw new ArgumentNullException(nameof(oldDataInstance));
            NewDataInstance = newDataInstance ?? throw new ArgumentNullException(nameof(newDataInstance));
        }
    }
}
