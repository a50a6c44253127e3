/*
 * Creates HttpClient instances that share one static handler. Passing false as the second argument
 * means disposing a client leaves that handler open. In the browser runtime, each client gets its
 * own default handler instead. EnsureServicePointSafety separately sets limits on the ServicePoint
 * for a URI.
 */
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace ElvaVio.Common;

public class HttpClientFactory : IHttpClientFactory
{
	private const int ConnectionLimit = 10;
	private static readonly HttpClientHandler httpClientHandler = new();
	/// <summary>
	/// Fifteen minutes gives 900000 milliseconds.
	/// </summary>
	private static readonly int leaseTimeout = (int)TimeSpan.FromMinutes(15).TotalMilliseconds;

	private static bool IsBrowser { get; } = RuntimeInformation.IsOSPlatform(OSPlatform.Create("BROWSER"));

	public static void EnsureServicePointSafety(Uri uri)
	{
		if (uri == null)
			throw new ArgumentNullException(nameof(uri));

		var servicePoint = ServicePointManager.FindServicePoint(uri);
		servicePoint.ConnectionLeaseTimeout = leaseTimeout;
		servicePoint.ConnectionLimit = ConnectionLimit;
	}

	public HttpClient CreateClient(string name)
	{
		if (IsBrowser)
			return new();
		else
			return new(httpClientHandler, false);
	}
}
