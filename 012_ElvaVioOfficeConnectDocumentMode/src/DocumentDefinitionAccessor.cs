using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Class for providing a loader to create a <see cref="IDocumentDefinition"/> during document load if needed.
    /// </summary>
    public static class DocumentDefinitionAccessor
    {
        private static IDocumentDefinitionProvider definitionProvider;

        /// <summary>
        /// Sets the loader for <see cref="IDocumentDefinition"/>.
        /// </summary>
        /// <param name="documentDefinitionProvider">The document definition provider.</param>
        public static void SetLoader(IDocumentDefinitionProvider documentDefinitionProvider)
        {
            definitionProvider = Throw.IfNull(documentDefinitionProvider, nameof(documentDefinitionProvider));
        }

        public static IDocumentDefinitionProvider DocumentDefinitionProvider
        {
            get
            {
                return definitionProvider ?? throw new InvalidOperationException("The document definition provider must be set before using this accessor");
            }
        }
    }
}
