/*
 * Holds, as compile-time string constants, the XML attribute and element names for documents,
 * sheets, parts, definitions and version metadata, so that writing and reading use identical
 * spellings.
 */
namespace ElvaVio.OfficeConnect.DocumentModel;

internal static class DocumentElementNames
{
    /// <summary>
    /// Attribute names are capitalized, unlike most element names; XML names are case-sensitive, so
    /// each value must stay exactly as written.
    /// </summary>
    public const string IdAttributeName = "Id";
    public const string NameAttributeName = "Name";

    public const string NameElementName = "name";
    public const string DocumentElementName = "document";
    public const string DocumentDefinitionCollectionElementName = "documentDefinitions";

    public const string SheetElementName = "sheet";
    public const string SheetCollectionElementName = "sheets";
    public const string SheetDefinitionCollectionElementName = "sheetDefinitions";

    public const string PartCollectionElementName = "parts";

    /// <summary>
    /// Capitalized, unlike the other element names.
    /// </summary>
    public const string LocationElementName = "Location";

    public const string VersionElementName = "version";
    public const string CreatedByElementName = "createdBy";
    public const string ModifiedByElementName = "modifiedBy";
    public const string CreatedDateElementName = "createdDate";
    public const string ModifiedDateElementName = "modifiedDate";
}
