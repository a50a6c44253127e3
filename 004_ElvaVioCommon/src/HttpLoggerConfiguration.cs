/*
 * Registers HTTP logging with a Microsoft logging builder. The configuration stores its five
 * settings as given, and ApplyConfiguration passes them to a private provider whose constructor
 * validates them. A null factory, url or formatter, or a null or empty token, therefore throws
 * when ApplyConfiguration runs, not when the configuration is built. The provider then creates a
 * new HttpLogger for each category, and all of them post to the same url with the same token and
 * formatter.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace ElvaVio.Common
{
    public class HttpLoggerConfiguration : ILoggerConfiguration
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly Uri url;
        private readonly string token;
        private readonly ILogMessageFormatter messageFormatter;
        private readonly LogLevel minimumLevel;

        public HttpLoggerConfiguration(IHttpClientFactory httpClientFactory, Uri url, string token, ILogMessageFormatter messageFormatter, LogLevel minimumLevel)
        {
            this.httpClientFactory = httpClientFactory;
            this.url = url;
            this.token = token;
            this.messageFormatter = messageFormatter;
            this.minimumLevel = minimumLevel;
        }

        public void ApplyConfiguration(ILoggingBuilder builder)
        {
            var provider = new HttpLoggerProvider(this.httpClientFactory, this.url, this.token, this.messageFormatter, this.minimumLevel);
            builder.AddProvider(provider);
        }

        private class HttpLoggerProvider : ILoggerProvider
        {
            private readonly IHttpClientFactory httpClientFactory;
            private readonly Uri url;
            private readonly string token;
            private readonly ILogMessageFormatter messageFormatter;
            private readonly LogLevel minimumLevel;

            public HttpLoggerProvider(IHttpClientFactory httpClientFactory, Uri url, string token, ILogMessageFormatter messageFormatter, LogLevel minimumLevel)
            {
                this.httpClientFactory = Throw.IfNull(httpClientFactory, nameof(httpClientFactory));
                this.url = Throw.IfNull(url, nameof(url));
                this.token = Throw.IfNullOrEmpty(token, nameof(token));
                this.messageFormatter = Throw.IfNull(messageFormatter, nameof(messageFormatter));
                this.minimumLevel = minimumLevel;
            }

            public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
            {
                // The category name is not used, so loggers for different categories send requests
                // that differ only in payload. The ElvaVio minimum level is converted to the
                // Microsoft scale here.
                return new HttpLogger(this.httpClientFactory, this.url, this.token, this.messageFormatter, this.minimumLevel.ToLoggingExtensionsLevel());
            }

            /// <summary>
            /// Disposal does nothing, because the client factory and formatter belong to whoever
            /// supplied them.
            /// </summary>
            public void Dispose() { }
        }
    }
}
