/*
 * Declares the public static class ServiceCollectionExtensions in the dependency injection
 * namespace; it has no members.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace Microsoft.Extensions.DependencyInjection
{
	public static class ServiceCollectionExtensions
	{	
	}
}
