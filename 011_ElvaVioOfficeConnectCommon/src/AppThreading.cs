/*
 * Fixed threading limits exposed as static properties: a parallel web request count and a general
 * thread count.
 */
namespace ElvaVio.OfficeConnect.Common;

public static class AppThreading
{
	public static int MaxParallelWebRequests => 5;

	public static int GeneralMaxThreadCount => -1;
}
