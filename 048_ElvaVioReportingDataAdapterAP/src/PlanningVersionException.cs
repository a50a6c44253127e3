/*
 * Declares an exception type derived from DataSourceException, so any handler catching
 * DataSourceException also catches it, with constructors passing message and inner exception
 * upward.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class PlanningVersionException : DataSourceException
    {
        public PlanningVersionException() { }

        public PlanningVersionException(string message):
            base(message) { }

        public PlanningVersionException(string message, Exception inner):
            base(message, inner) { }
    }

}
