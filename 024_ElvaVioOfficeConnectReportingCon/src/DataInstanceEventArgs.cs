/*
 * Event payload holding one required data instance; GetElementsStarted uses it to name the
 * instance being queried.
 */
using System;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class DataInstanceEventArgs : EventArgs
    {
        public DataInstance Instance { get; }

        public DataInstanceEventArgs(DataInstance instance)
        {
            Instance = instance ?? throw new ArgumentNullException(nameof(instance));
        }
    }
}
