using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Copies of the report definitions of a document, or of some of its sheets, taken before an
    /// action changes them, so that the action's revert can put them back.
    /// </summary>
    internal sealed class ReportDefinitionSnapshot
    {
        private readonly Document document;
        private readonly bool hasDocumentDefinition;
        private readonly ReportDocumentDefinition documentDefinition;
        private readonly List<(Sheet sheet, ReportSheetDefinition definition)> sheetDefinitions;

        private ReportDefinitionSnapshot(Document document, bool includeDocumentDefinition, IEnumerable<Sheet> sheets)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.hasDocumentDefinition = includeDocumentDefinition;
            if (includeDocumentDefinition)
            {
                this.documentDefinition = document.GetDefinition<ReportDocumentDefinition>()?.DeepClone() as ReportDocumentDefinition;
            }

            // A sheet without a report definition is kept with null, so that a definition that
            // the action adds is removed again.
            this.sheetDefinitions = sheets.Where(s => s != null).Distinct()
                .Select(s => (s, s.GetDefinition<ReportSheetDefinition>()?.DeepClone() as ReportSheetDefinition)).ToList();
        }

        /// <summary>
        /// Copies the report definitions of the given sheets.
        /// </summary>
        public static ReportDefinitionSnapshot OfSheets(Document document, params Sheet[] sheets)
        {
            return new ReportDefinitionSnapshot(document, false, sheets);
        }

        /// <summary>
        /// Copies the report definition of the document and those of the given sheets.
        /// </summary>
        public static ReportDefinitionSnapshot OfDocument(Document document, IEnumerable<Sheet> sheets)
        {
            return new ReportDefinitionSnapshot(document, true, sheets);
        }

        /// <summary>
        /// Puts the copied definitions back and tells the listeners, if an invoker is given, that
        /// the sheets changed.
        /// </summary>
        public void Restore(IDocumentEventInvoker documentEventInvoker, object sender)
        {
            if (this.hasDocumentDefinition)
            {
                this.document.RemoveDefinition<ReportDocumentDefinition>();
                if (this.documentDefinition != null)
                {
                    this.document.AddDefinition(this.documentDefinition);
                }
            }

            foreach (var (sheet, definition) in this.sheetDefinitions)
            {
                sheet.RemoveDefinition<ReportSheetDefinition>();
                if (definition != null)
                {
                    sheet.AddDefinition(definition);
                    // The copy's groups are linked to the copied parts.
                    definition.SyncGroups();
                }

                documentEventInvoker?.OnSheetChanged(sender, new ReportDefinitionChangedEventArgs(sheet, this.document, ReportDefinitionChangeType.Full));
            }

            if (this.hasDocumentDefinition)
            {
                documentEventInvoker?.OnDocumentChanged(sender, new DocumentChangedEventArgs(this.document, DocumentChangeType.DefinitionChanged));
            }
        }
    }
}
