/*
 * Builds the "Custom Dimensions" branch of the report element tree from an XML file embedded in
 * this assembly. GetElementTree picks the resource by connection, wraps it in a group root and
 * hands the single dimensions element to AddDimensionNode. AddDimensionNode turns each dimension
 * into a tree node. AddDimensionValueNode then walks nested dimensionValue elements recursively,
 * and GetDimensionValue converts each one into a DimensionValue that shares its dimension's
 * element type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// A Dimension provider.
    /// </summary>
    public class DimensionsProvider : ReportElementProvider
    {
        private const string DimensionXmlElement = "dimension";

        private const string DimensionValueXmlElement = "dimensionValue";

        private const string DimensionsXmlElement = "dimensions";

        /// <summary>
        /// Every Dimension element gets this same identifier, so dimensions are told apart only by
        /// the type identity built from their XML id.
        /// </summary>
        private const int DimensionTypeId = 0;

        /// <summary>
        /// Gets the display sort order for this provider.
        /// </summary>
        public override int SortOrder { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionsProvider"/> class.
        /// </summary>
        /// <param name="credential">API access credential.</param>
        /// <param name="connectionInfo">Server connection information.</param>
        /// <param name="sortOrder">Display sort order for this provider.</param>
        public DimensionsProvider(ICredential credential, ConnectionInfo connectionInfo, int sortOrder)
            : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            this.SortOrder = sortOrder;
        }

        /// <summary>
        /// Gets the element tree for the dimension.
        /// </summary>
        /// <param name="dataInstance">Instance.</param>
        /// <returns>Element tree.</returns>
        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            // Non-unique test connections read a separate resource, so the two cases can ship
            // different dimension sets.
            var fileName = MockUtilities.IsNonUniqueTestConnection(this.ConnectionInfo) ? "DimensionsWithAccount.xml" : "Dimensions.xml";
            // The resource name is the namespace plus the file name, so renaming the namespace or
            // moving the file breaks this lookup.
            var xDoc = XDocument.Load(this.GetType().Assembly.GetManifestResourceStream(typeof(DimensionsProvider).Namespace + "." + fileName));
            var groupRoot = new ReportElementNode(new ReportElementGroup(new MockReportElementGroupIdentity(DimensionsXmlElement), "Custom Dimensions"));
            // Single() throws if the document has no dimensions element or has more than one.
            AddDimensionNode(xDoc.Descendants(DimensionsXmlElement).Single(), groupRoot);

            return groupRoot;
        }

        private static void AddDimensionNode(XElement dimensionsXml, ReportElementNode reportElementTree)
        {
            foreach (var dimensionXml in dimensionsXml.Elements(DimensionXmlElement))
            {
                // The id and name attributes are required: a missing attribute fails on .Value,
                // and a non-numeric id fails in int.Parse.
                var dimTypeId = int.Parse(dimensionXml.Attribute("id").Value, CultureInfo.InvariantCulture);
                var dimensionName = dimensionXml.Attribute("name").Value;
                var isRestricted = dimensionXml.GetAttributeValue("isRestricted", false);
                var allowRollup = dimensionXml.GetAttributeValue("allowRollup", false);
                var filterOnly = dimensionXml.GetAttributeValue("filterOnly", false);

                var groupElementTypeIdentity = new MockReportElementTypeIdentity(EntityType.Dimension, dimTypeId);
                var groupReportElementType = new MockReportElementType(groupElementTypeIdentity, dimensionName, isRestricted);
                ReportElement dimensionReportElement = new Dimension(new MockReportElementIdentity(DimensionTypeId, groupReportElementType), dimensionName);

                ReportElementNode dimensionReportElementNode = null;

                // A dimension that is filter-only and does not allow rollup becomes a type group
                // that can't be added to the report, instead of a Dimension element. Its values
                // still hang beneath it.
                if (allowRollup == false && filterOnly)
                {
                    var groups = new ReportElementTypeGroup(groupElementTypeIdentity, dimensionName, true)
                    {
                        CanAddToTheReport = false
                    };
                    dimensionReportElementNode = reportElementTree.AppendChild(groups);
                }
                else
                {
                    dimensionReportElementNode = reportElementTree.AppendChild(dimensionReportElement);
                }

                // isRestricted is passed as isDefault, but only for the first level of values. The
                // recursive call below leaves isDefault at false, so nested values are never
                // marked default.
                AddDimensionValueNode(dimensionXml, dimensionReportElementNode, groupReportElementType, isRestricted);
            }
        }

        private static void AddDimensionValueNode(XElement dimensionXml, ReportElementNode reportElementTree, ReportElementType reportElementType, bool isDefault = false)
        {
            // Stops the recursion at leaf elements that have no children.
            if (!dimensionXml.HasElements)
            {
                return;
            }

            foreach (var dimensionValueXml in dimensionXml.Elements(DimensionValueXmlElement))
            {
                var dimensionNode = reportElementTree.AppendChild(GetDimensionValue(dimensionValueXml, reportElementType, isDefault));
                // Recurses so that XML nesting of dimensionValue elements becomes parent and child
                // nodes in the tree.
                AddDimensionValueNode(dimensionValueXml, dimensionNode, reportElementType);
            }
        }

        private static DimensionValue GetDimensionValue(XElement dimensionValueXml, ReportElementType elementType, bool isDefault)
        {
            var id = int.Parse(dimensionValueXml.Attribute("id").Value, CultureInfo.InvariantCulture);
            var code = dimensionValueXml.Attribute("code").Value;
            // displayName is optional and becomes null when the attribute is absent.
            var displayName = dimensionValueXml.Attribute("displayName")?.Value;

            // The code serves as both name and description, so an empty code makes the
            // DimensionValue constructor throw.
            return new DimensionValue(
                new MockReportElementIdentity(id, elementType), code, displayName, code)
            { IsDefault = isDefault };
        }
    }
}
