/*
 * Init-only settings for a data source: logger configurations for general and metrics logging,
 * extra key/value information, and instance and user identifiers.
 */
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common;

public class DataSourceInfo
{
	#region Logging
	public ILoggerConfiguration LoggerConfiguration { get; init; }
	public ILoggerConfiguration MetricsLoggerConfiguration { get; init; }

	#endregion

	public KeyValuePairEnumerable<string, string> AdditionalInfo { get; init; }

	public string InstanceIdentifier { get; init; }

	public string UserIdentifier { get; init; }
}
