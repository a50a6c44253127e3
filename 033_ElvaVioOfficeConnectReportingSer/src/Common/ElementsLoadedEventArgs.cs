/*
 * Event data naming the data instance whose elements were loaded. The constructor rejects null, so
 * DataInstance is never null.
 */
using System;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public class ElementsLoadedEventArgs : EventArgs
    {
        public ElementsLoadedEventArgs(DataInstance dataInstance)
        {
            DataInstance = Throw.IfNull(dataInstance, "dataInstance");
        }

        public DataInstance DataInstance { get; }
    }
}
