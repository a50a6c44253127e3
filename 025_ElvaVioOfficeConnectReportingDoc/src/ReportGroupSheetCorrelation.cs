using System;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using TSignature = System.Tuple<System.Guid, System.Guid>;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represents a correlation between a <see cref="ReportGroup"/> and a report <see cref="Sheet"/>.
    /// </summary>
    /// <seealso cref="Tuple{System.Guid, System.Guid}" />
    internal class ReportGroupSheetCorrelation :
        TSignature,
        IDeepCloneable<ReportGroupSheetCorrelation>
    {
        /// <summary>
        /// These names form the persisted XML format; renaming them breaks reading of stored
        /// documents.
        /// </summary>
        private const string ElementName = "info";
        private const string SheetIdAttributeName = "sheetId";
        private const string GroupIdAttributeName = "groupId";

        /// <summary>
        /// Gets the sheet identifier.
        /// </summary>
        /// <value>
        /// The sheet identifier.
        /// </value>
        public Guid SheetId => Item1;

        /// <summary>
        /// Gets the group identifier.
        /// </summary>
        /// <value>
        /// The group identifier.
        /// </value>
        public Guid GroupId => Item2;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupSheetCorrelation"/> class.
        /// </summary>
        public ReportGroupSheetCorrelation(
            Guid sheetId,
            Guid groupId)
            : base(sheetId, groupId)
        {
        }
        
        internal XElement ToXml()
        {
            // XmlConvert keeps the GUID text culture-independent, so FromXml reads back exactly
            // what was written.
            return new XElement(ElementName,
                new XAttribute(SheetIdAttributeName, XmlConvert.ToString(SheetId)),
                new XAttribute(GroupIdAttributeName, XmlConvert.ToString(GroupId)));
        }

        internal static ReportGroupSheetCorrelation FromXml(XElement element)
        {
            // An element with a different name is rejected before any attribute is read.
            element.AssertName(ElementName);

            // A missing attribute becomes Guid.Empty instead of failing, so a partial entry still
            // loads but matches no real sheet or group.
            return new ReportGroupSheetCorrelation(
                element.GetAttributeValue(SheetIdAttributeName, Guid.Empty),
                element.GetAttributeValue(GroupIdAttributeName, Guid.Empty));
        }

        /// <summary>
        /// Returns a deep clone of the instance.
        /// </summary>
        /// <returns>A deep clone of the instance.</returns>
        public ReportGroupSheetCorrelation DeepClone()
        {
            // Both parts are value-type GUIDs, so copying the two ids is a full deep clone.
            return new ReportGroupSheetCorrelation(SheetId, GroupId);
        }
    }
}
