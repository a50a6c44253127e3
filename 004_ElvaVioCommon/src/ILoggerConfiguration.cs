/*
 * Contract for applying logging setup to a Microsoft.Extensions.Logging ILoggingBuilder.
 */
using Microsoft.Extensions.Logging;

namespace ElvaVio.Common
{
    public interface ILoggerConfiguration
    {
        void ApplyConfiguration(ILoggingBuilder builder);
    }
}
