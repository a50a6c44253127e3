/*
 * Sends log entries over HTTP. Log filters by level, turns the entry into a payload string with
 * the injected formatter, and starts PostAsync on the thread pool without waiting for it.
 * PostAsync posts the payload as UTF-8 JSON to the fixed endpoint with a bearer token header.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ElvaVio.Common
{
    internal class HttpLogger : Microsoft.Extensions.Logging.ILogger
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly Uri endpoint;
        private readonly string authToken;
        private readonly ILogMessageFormatter formatter;
        private readonly Microsoft.Extensions.Logging.LogLevel minimumLevel;

        public HttpLogger(IHttpClientFactory httpClientFactory, Uri endpoint, string authToken, ILogMessageFormatter formatter, Microsoft.Extensions.Logging.LogLevel minimumLevel)
        {
            this.httpClientFactory = Throw.IfNull(httpClientFactory, nameof(httpClientFactory));
            this.endpoint = Throw.IfNull(endpoint, nameof(endpoint));
            // The token must be non-empty. It becomes the text after "Bearer " in every request.
            this.authToken = Throw.IfNullOrEmpty(authToken, nameof(authToken));
            this.formatter = Throw.IfNull(formatter, nameof(formatter));
            this.minimumLevel = minimumLevel;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            return logLevel >= this.minimumLevel;
        }

        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // The injected formatter receives both the ElvaVio level and the caller's formatter,
            // and it decides the payload's shape.
            string payload = this.formatter.Format(logLevel.ToLogLevel(), state, exception, formatter);

            // Fire and forget / Background task
            var postTask = Task.Run(() =>
            {
                return PostAsync(payload);
            });
        }

        private async Task<HttpResponseMessage> PostAsync(string payload)
        {
            // A new client is created for each post. The await sits inside the using blocks, so
            // the client, body and request are disposed only after SendAsync has finished.
            using (HttpClient httpClient = this.httpClientFactory.CreateClient())
            using (var content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json"))
            using (var request = new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = content })
            {
                request.Headers.Add("Authorization", "Bearer " + authToken);
                return await httpClient.SendAsync(request).ConfigureAwait(false);
            }
        }
    }
}
