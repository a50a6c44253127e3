/*
 * Turns one of three fixed string identities into a new report document definition, report part or
 * report sheet definition. Each call creates a new instance; any other value, or an identity that
 * is not a StringIdentity, throws ArgumentException.
 */
using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public class DocumentDefinitionProvider : IDocumentDefinitionProvider
    {
        public IDocumentDefinition CreateDocumentDefinition(Identity identity)
        {
            Throw.IfNull(identity, "identity");
            // The match needs both a StringIdentity and an exact, case-sensitive comparison of its
            // ToString result.
            if (identity is StringIdentity stringIdentity && stringIdentity.ToString() == "reportDocumentDefinition")
            {
                return new ReportDocumentDefinition();
            }
            throw new ArgumentException("The specified identity is not supported by this loader.", "identity");
        }

        public Part CreatePart(Identity identity)
        {
            Throw.IfNull(identity, "identity");
            if (identity is StringIdentity stringIdentity && stringIdentity.ToString() == "reportPart")
            {
                return new ReportPart();
            }
            throw new ArgumentException("The specified identity is not supported by this loader.", "identity");
        }

        public ISheetDefinition CreateSheetDefinition(Identity identity)
        {
            Throw.IfNull(identity, "identity");
            if (identity is StringIdentity stringIdentity && stringIdentity.ToString() == "reportSheetDefinition")
            {
                return new ReportSheetDefinition();
            }
            throw new ArgumentException("The specified identity is not supported by this loader.", "identity");
        }
    }
}
