using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Tree provider to query and build a tree of <see cref="ElementTreeBuildInfo"/>
    /// </summary>
    public class ElementTreeProvider
    {
        private readonly IReportElementAccess reportElementAccess;

        /// <summary>
        /// Constructs a new instance of the <see cref="ElementTreeProvider"/> class.
        /// </summary>
        /// <param name="reportElementAccess">The report element access to fetch elements from.</param>
        public ElementTreeProvider(IReportElementAccess reportElementAccess)
        {
            this.reportElementAccess = Throw.IfNull(reportElementAccess, nameof(reportElementAccess));
        }

        /// <summary>
        /// Fetch and build a tree
        /// </summary>
        /// <param name="options">Build options</param>
        /// <returns>items</returns>
        public async Task<IEnumerable<ITreeItem>> GetRootElementsAsync(ElementTreeHelperOptions options)
        {
            // Root nodes are built with the caller's options. A null options value is replaced
            // with defaults inside the helper.
            var elements = await this.reportElementAccess.GetRootNodesAsync().ConfigureAwait(false);
            var treeBuildInfo = new ElementTreeBuildInfo(elements);
            return ElementTreeHelper.CreateTree(treeBuildInfo, options);
        }

        /// <summary>
        /// Retreive child elements of the given parent identity
        /// </summary>
        /// <param name="parentIdentity">Parent to query elements from</param>
        /// <param name="offset">The offset</param>
        /// <param name="limit">The maximum number of elements to return</param>
        /// <param name="options">Build options</param>
        /// <returns>An array of tree items</returns>
        public async Task<TreeNavigationResult> GetChildElementsAsync(Identity parentIdentity, int offset, int limit,
            ElementTreeHelperOptions options)
        {
            var result = await this.reportElementAccess.GetElementsAsync(
                ElementNavigationOptions.Children, offset, limit, new[] { parentIdentity }).ConfigureAwait(false);
            // Children are requested for a single parent, so only the first result is used. A
            // missing result or element gives null rather than an empty result.
            var element = result?.FirstOrDefault()?.Element;
            if (element == null)
            {
                return null;
            }

            var treeBuildInfo = new ElementTreeBuildInfo(element.Children);
            CreateTreeResult createTreeResult = ElementTreeHelper.CreateTreeItems(treeBuildInfo, options);
            
            // Nodes hidden by the options are subtracted from the server total. For example, 50
            // total with 2 hidden reports 48.
            int totalCount =  result.First().TotalCount - createTreeResult.DiffCount;
            return new (createTreeResult.Children, totalCount, offset);
        }

        /// <summary>
        /// Retrieve child elements of the given parent identity navigated to a specific child item
        /// </summary>
        /// <param name="parentIdentity">Parent to query elements from</param>
        /// <param name="targetChildIdentity">Child element to set the navigation location to</param>
        /// <param name="limit">The maximum number of elements to return</param>
        /// <returns>An array of tree items</returns>
        public async Task<TreeNavigationResult> GetChildElementsAsync(
            Identity parentIdentity,
            Identity targetChildIdentity,
            int limit)
        {
            var naviationResult = await this.reportElementAccess.NavigateToElement(parentIdentity, targetChildIdentity, limit)
                .ConfigureAwait(false);

            // Single throws unless exactly one navigation info comes back for the one parent that
            // was requested.
            var navigationInfo = naviationResult.NavigationInfo.Single();
            var treeBuildInfo = new ElementTreeBuildInfo(naviationResult.Element.Children);
            // Default options are used, so the navigated page has no selection, exclusions or
            // special time nodes.
            var items =  ElementTreeHelper.CreateTree(treeBuildInfo, new ElementTreeHelperOptions());

            return new TreeNavigationResult(items, navigationInfo.TotalCount, navigationInfo.Offset);
        }
    }
}
