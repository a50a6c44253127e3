/*
 * Base exception whose constructors are all protected, so it can only be created through a derived
 * type; the message and inner exception go to Exception.
 */
using System;

namespace ElvaVio.Common
{
    public class SpreadsheetApplicationException : Exception
    {
        protected SpreadsheetApplicationException()
        { }

        protected SpreadsheetApplicationException(string message)
            : base(message)
        { }
        
        protected SpreadsheetApplicationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
