using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.DocumentModel;

/// <summary>
/// Factory that builds definitions and parts from an Identity.
/// </summary>
public interface IDocumentDefinitionProvider
{
    /// <summary>
    /// Create a document definition for the given identity.
    /// </summary>
    IDocumentDefinition CreateDocumentDefinition(Identity identity);

    /// <summary>
    /// Create a sheet definition for the given identity.
    /// </summary>
    ISheetDefinition CreateSheetDefinition(Identity identity);

    /// <summary>
    /// Create a part according to the keyed identity give.
    /// </summary>
    /// <param name="identity">The identity key of the part.</param>
    /// <returns>A new part or null if the identity of the key is not known.</returns>
    Part CreatePart(Identity identity);
}
