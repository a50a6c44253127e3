/*
 * Holds the XML element and attribute names for report documents, sheets, parts, their content,
 * suppressions, labels, groups, tiers, elements and hierarchy parts. Code that builds or matches
 * XML by these names shares one spelling, and changing a value changes the name in any XML built
 * from it.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    internal static class ReportDocumentXmlNames
    {
        public const string CriteriaElementName = "criteria";
        public const string LabelElementName = "label";
        public const string ReportPartElementName = "reportPart";
        public const string ReportDocumentDefinitionElementName = "reportDocumentDefinition";
        public const string ReportSheetDefinitionElementName = "reportSheetDefinition";
        /// <summary>
        /// The value differs from the constant's name: part content goes under
        /// "reportDefinitionInfo".
        /// </summary>
        public const string ReportPartContentElementName = "reportDefinitionInfo";
        public const string SuppressionsElementName = "suppressions";
        /// <summary>
        /// An attribute name, unlike the element names around it.
        /// </summary>
        public const string TypeAttributeName = "type";
        public const string TextElementName = "text";

        public const string GroupsElementName = "groups";
        public const string GroupElementName = "group";
        public const string TiersElementName = "tiers";
        public const string TierElementName = "tier";
        public const string ElementsElementName = "elements";
        public const string ElementElementName = "element";

        /// <summary>
        /// These two values begin with a capital letter, unlike the camel-case names above. XML
        /// names are case-sensitive, so "lastModifiedDate" would not match.
        /// </summary>
        public const string LastModifedDateElementName = "LastModifiedDate";
        public const string LastUpdatedDateElementName = "LastUpdatedDate";

        //Hierarchy Part
        public const string HierarchyPartsElementName = "hierarchyParts";
        public const string HierarchyPartElementName = "hierarchyPart";
        /// <summary>
        /// The value is the plain word "children". Only the constant's name ties it to hierarchy
        /// parts.
        /// </summary>
        public const string HierarchyPartChildrenElementName = "children";
        public const string HierarchyOptionsElementName = "options";
        public const string PartNodeElementName = "partNode";
        /// <summary>
        /// An attribute name, not an element name.
        /// </summary>
        public const string PartIdAttributeName = "partId";

        //Entity referenced by the elements on grid parts
        public const string ParentEntitiesElementName = "parentEntities";
    }
}
