using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Describes an error met while an operation ran.
    /// </summary>
    [Serializable]
    public class ErrorInfo
    {
        /// <summary>
        /// The message of the exception that stopped the operation.
        /// </summary>
        public string ExceptionMsg { get; set; }

        /// <summary>
        /// Returns the error in one short line.
        /// </summary>
        public string ToBriefString()
        {
            return this.ExceptionMsg ?? string.Empty;
        }
    }
}
