/*
 * Defines an exception type that adds nothing to Exception beyond the usual three constructors, so
 * callers can raise it bare, with a message, or wrapping a cause.
 */
using Microsoft.Extensions.Http;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Security.Authentication;
using System.Security;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

#pragma warning disable CA1822
#pragma warning disable CA1851

namespace ElvaVio.Planning.Common
{
    public class TokenCredentialDeserializationException : Exception
    {
        public TokenCredentialDeserializationException() { }
        public TokenCredentialDeserializationException(string message) : base(message) { }
        /// <summary>
        /// Keeps the caught failure as InnerException, so its own stack trace survives.
        /// </summary>
        public TokenCredentialDeserializationException(string message, Exception innerException) : base(message, innerException) { }
    }

}
