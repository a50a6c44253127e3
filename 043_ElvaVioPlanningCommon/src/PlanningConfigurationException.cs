/*
 * Exception for planning configuration errors, offering the standard constructors: none, a
 * message, or a message with an inner exception.
 */
using System;

namespace ElvaVio.Planning.Common
{
    public class PlanningConfigurationException : Exception
    {
        public PlanningConfigurationException() { }

        public PlanningConfigurationException(string message) 
            : base(message) { }

        public PlanningConfigurationException(string message, Exception inner) 
            : base(message, inner) { }
    }
}
