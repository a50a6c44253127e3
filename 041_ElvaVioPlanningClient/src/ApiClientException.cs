/*
 * Reports a failed API call either with a given message or, when none was stored, with text built
 * from the HTTP status code and reason phrase.
 */
using System;
using System.Net;

namespace ElvaVio.Planning.Client
{
    public class ApiClientException : Exception
    {
        private readonly string message;

        public HttpStatusCode StatusCode { get; }

        public string ReasonPhrase { get; }
        
        public ApiClientException(HttpStatusCode statusCode, string reasonPhrase)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        /// <summary>
        /// This overload keeps its message in the private field. Message therefore reports
        /// the message passed in.
        /// </summary>
        public ApiClientException(
            HttpStatusCode statusCode, 
            string reasonPhrase, 
            string message, 
            Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            this.message = message;
        }

        /// <summary>
        /// StatusCode stays 0 and ReasonPhrase null with this constructor and the next one.
        /// </summary>
        public ApiClientException(string message)
            :base(message)
        {
            this.message = message;
        }

        public ApiClientException(string message, Exception innerException)
            : base(message, innerException)
        {
            this.message = message;
        }

        /// <summary>
        /// Any call throws, so an instance can't be made without arguments.
        /// </summary>
        public ApiClientException()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With no stored message, status NotFound and reason "Not Found" give "Api request failed
        /// with status code &lt;&lt;NotFound&gt;&gt; and ReasonPhrase &lt;&lt;Not Found&gt;&gt;".
        /// </summary>
        public override string Message => message ?? $"Api request failed with status code <<{StatusCode}>> and ReasonPhrase <<{ReasonPhrase}>>";
    }
}
