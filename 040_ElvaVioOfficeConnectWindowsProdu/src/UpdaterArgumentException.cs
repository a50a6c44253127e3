/*
 * Exception for invalid updater arguments that can carry the offending parameter's name and
 * include it in the reported message.
 */
using System;
using System.Globalization;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    public class UpdaterArgumentException : Exception
    {
        /// <summary>
        /// Set only by the two constructors that take a parameter name; otherwise it stays null.
        /// </summary>
        private readonly string parameterName;

        public UpdaterArgumentException()
        {
        }

        public UpdaterArgumentException(string message) : base(message)
        {
        }

        public UpdaterArgumentException(string message, Exception inner) : base(message, inner)
        {
        }

        public UpdaterArgumentException(string message, string parameterName) : base(message)
        {
            this.parameterName = parameterName;
        }

        public UpdaterArgumentException(string message, string parameterName, Exception inner) : base(message, inner)
        {
            this.parameterName = parameterName;
        }

        public override string Message
        {
            get
            {
                // A null or empty name falls back to the plain base message.
                if (string.IsNullOrEmpty(parameterName))
                {
                    return base.Message;
                }
                // Fills a resource format string with the base message and the parameter name,
                // using current-culture formatting.
                return string.Format(CultureInfo.CurrentCulture, Strings.UpdaterArgumentExceptionMessageFormat, base.Message, parameterName);
            }
        }
    }
}
