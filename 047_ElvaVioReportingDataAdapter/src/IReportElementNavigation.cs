using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>Provides element navigation access to the DataAdapter instance.</summary>
	/// <remarks>
	///    Methods can be called concurrently on multiple threads.
	/// </remarks>
	public interface IReportElementNavigation
	{
		/// <summary>Gets the proximity element(s) that came before(left of) and after(right of) specified listed
		/// elements.</summary>
		Task<IEnumerable<ElementAccessResult>> GetElementsAsync(ElementNavigationOptions navigationOptions, IEnumerable<Identity> ids);

		/// <summary>Gets the proximity element(s) that came before(left of) and after(right of) the given
		/// elements.</summary>
		Task<IEnumerable<ElementAccessResult>> GetElementsAsync(ElementNavigationOptions navigationOptions, params Identity[] ids);

		/// <summary>Gets a proximity set of elements above(and to the left of) and below(and to the right of)
		/// the specified listed elements.</summary>
		Task<IEnumerable<ElementAccessResult>> GetElementsAsync(ElementNavigationOptions navigationOptions, int offset, int limit, IEnumerable<Identity> ids);

		/// <summary>Gets the depth of the element's [non-deterministic] node.</summary>
		Task<int> GetNodeDepthAsync(Identity id);

		/// <summary>Gets the elements attributed to the provided identities.</summary>
		/// <remarks>
		/// The type hierarchy provides that any identity
		/// of the given type is already unique. This API allows type generic API's to take
		/// advantage of that fact, allowing separate components to clearly communicate parameters.
		/// </remarks>
		Task<IEnumerable<ReportElementIdentity>> OrderElementIdentities(IEnumerable<ReportElementIdentity> ids);

		/// <summary>Provides progressive navigation from start element to paginated target.</summary>
		/// <param name="startElement">The start position (element hierarchy position) from where you wish to navigate from.</param>
		/// <param name="targetElement">The target position (element hierarchy position) that you wish the result to contain in its bounds.</param>
		/// <param name="limit">The number of elements to return. If there are limit + 1 elements in the scope, either support
        /// infinite scroll or root the results in the data adapter so that the result set can always be legibly truncated.</param>
		Task<ElementNavigationResult> NavigateToElement(Identity startElement, Identity targetElement, int limit);
	}

	/// <summary>The set of element navigation options.</summary>
	public enum NavigationDirection
	{
		/// <summary>Navigates toward descendants in a hierarchy specifically, lower levels.</summary>
		TowardDescendant = 0,

		/// <summary>Navigates toward ancestors in a hierarchy specificly, higher levels.</summary>
		TowardAncestor = 1
	}
}
