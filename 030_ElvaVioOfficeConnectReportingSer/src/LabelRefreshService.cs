/*
 * Works out the text of dynamic report labels on a sheet and yields one CellResult per spreadsheet
 * cell to write. Label definitions from every part of the sheet are first resolved once in bulk:
 * system ones through a resolver fed lazily fetched workbook info, instance ones through a session
 * resolver. Labels are then produced in three passes: cell-anchored labels, then row labels spread
 * across criteria columns, then column labels spread across criteria rows. A HashSet of cell
 * addresses, shared by the passes, keeps a cell filled by an earlier pass from being produced
 * again by the row and column passes. Element labels are resolved per label, against the row
 * and/or column parts that frame it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class LabelRefreshService : ILabelRefreshService
    {
        private readonly DataSession session;
        private readonly IReportElementResultProvider elementsProvider;
        private readonly ReportDocumentDefinition documentDefinition;
        private readonly Rounding rounding;
        /// <summary>
        /// Deferred so the workbook client is only queried when a sheet actually contains system
        /// label definitions.
        /// </summary>
        private readonly Lazy<WorkbookRuntimeInfo> workbookRuntimeInfo;

        private readonly DateTime reportDate;
        private readonly ILabelDefinitionResolverFactory labelDefinitionResolverFactory;
        private readonly DateTimeFormatInfo dateTimeFormatInfo;

        /// <summary>
        /// Reads the report date and rounding from the document definition once, so every refresh
        /// through this instance uses the same values.
        /// </summary>
        public LabelRefreshService(DataSession session, Document document, IWorkbookClient workbookClient, ILabelDefinitionResolverFactory labelDefinitionResolverFactory, DateTimeFormatInfo dateTimeFormatInfo)
        {
            Throw.IfNull(document, nameof(document));
            Throw.IfNull(workbookClient, nameof(workbookClient));
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            elementsProvider = new ReportElementResultProvider(session);
            workbookRuntimeInfo = new Lazy<WorkbookRuntimeInfo>(() => workbookClient.RetrieveWorkbookInfo());
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            reportDate = documentDefinition.ReportDate;
            rounding = documentDefinition.Options.Rounding;
            this.labelDefinitionResolverFactory = Throw.IfNull(labelDefinitionResolverFactory, nameof(labelDefinitionResolverFactory));
            this.dateTimeFormatInfo = Throw.IfNull(dateTimeFormatInfo, nameof(dateTimeFormatInfo));
        }

        /// <summary>
        /// Resolves the whole sheet: passing null rows and columns also makes the iterator use
        /// currentRefreshDate as the last refresh time.
        /// </summary>
        public IEnumerable<CellResult> ResolveLabelDefinitions(Sheet sheet, ICriteriaProvider criteriaProvider, DateTime currentRefreshDate)
        {
            return ResolveLabelDefinitions(sheet, criteriaProvider, null, null, currentRefreshDate);
        }

        /// <summary>
        /// Arguments are checked here rather than in the iterator so that a null argument throws
        /// when the method is called, not when the caller first enumerates the result.
        /// </summary>
        public IEnumerable<CellResult> ResolveLabelDefinitions(Sheet sheet, ICriteriaProvider criteriaProvider, IEnumerable<int> rows, IEnumerable<int> columns, DateTime currentRefreshDate)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (criteriaProvider == null)
            {
                throw new ArgumentNullException(nameof(criteriaProvider));
            }

            return ResolveLabelDefinitionsIterator(sheet, criteriaProvider, rows, columns, currentRefreshDate);
        }

        /// <summary>
        /// Deferred: nothing is read from the sheet until the caller enumerates, and the three
        /// passes run lazily in order.
        /// </summary>
        private IEnumerable<CellResult> ResolveLabelDefinitionsIterator(Sheet sheet, ICriteriaProvider criteriaProvider, IEnumerable<int> rows, IEnumerable<int> columns, DateTime currentRefreshDate)
        {
            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // A full refresh (rows and columns both null) uses the current refresh time; a partial
            // refresh keeps the time stored on the sheet, so system labels do not change for a
            // partial update.
            var lastRefreshDate = rows == null && columns == null
                    ? currentRefreshDate
                    : sheetDefinition.LastRefreshTime;
            var rowParts = sheetDefinition.GetParts(LocationInfo.RowLocationInfoIdentity);
            var columnParts = sheetDefinition.GetParts(LocationInfo.ColumnLocationInfoIdentity);
            var cellParts = sheetDefinition.GetParts(LocationInfo.CellLocationInfoIdentity);
            // Filled as cells are produced; the row pass checks and adds to it, the column pass
            // only checks it, so a cell claimed by the cell or row pass is not produced again.
            var existingCellValues = new HashSet<CellAddress>();

            // Resolved eagerly for every label on the sheet, including labels outside the criteria
            // context, before any pass runs.
            var resolvedLabelDefinitions = GetResolvedSystemAndInstanceLabelDefinitions(sheetDefinition, lastRefreshDate);

            foreach (var cellResult in GetCellLabels(criteriaProvider, sheet, cellParts, rowParts, columnParts, existingCellValues, resolvedLabelDefinitions))
            {
                yield return cellResult;
            }

            // Row labels are considered only for rows inside the context; each then fills the
            // cells where it crosses qualifying column parts.
            foreach (var rowPart in rowParts.Where(part => part.Content != null
                && part.Content is ReportLabel
                && criteriaProvider.DoesContextContainRow(part.Location.GetCellAddress().Row)))
            {
                foreach (var cellResult in ResolveRowLabelDefinition(rowPart, columnParts, criteriaProvider, sheet, existingCellValues, resolvedLabelDefinitions))
                {
                    yield return cellResult;
                }
            }

            foreach (var columnPart in columnParts.Where(part => part.Content != null
                && part.Content is ReportLabel
                && criteriaProvider.DoesContextContainsColumn(part.Location.GetCellAddress().Column)))
            {
                foreach (var cellResult in ResolveColLabelDefinition(columnPart, rowParts, criteriaProvider, sheet, existingCellValues, resolvedLabelDefinitions))
                {
                    yield return cellResult;
                }
            }
        }

        /// <summary>
        /// Gathers label definitions from all sheet parts, splits them by kind, and resolves each
        /// kind in one batch; a kind with no definitions leaves its result property null.
        /// </summary>
        private ResolvedSystemAndInstanceLabelDefinitions GetResolvedSystemAndInstanceLabelDefinitions(ReportSheetDefinition sheetDefinition, DateTime lastRefreshDate)
        {
            var result = new ResolvedSystemAndInstanceLabelDefinitions();
            // HashSets drop repeated definitions, by the equality those types define, before
            // resolution.
            var instanceLabels = new HashSet<InstanceLabelDefinition>();
            var systemLabels = new HashSet<SystemLabelDefinition>();

            var labelDefinitions = sheetDefinition
                .GetParts()
                .Where(i => i.Content != null && i.Content is ReportLabel)
                .Select(i => i.Content as ReportLabel)
                .Where(i => i.LabelDefinitions != null)
                .SelectMany(i => i.LabelDefinitions);
            foreach (var labelDefinition in labelDefinitions)
            {
                if (labelDefinition is InstanceLabelDefinition instanceLabelDefinition)
                {
                    instanceLabels.Add(instanceLabelDefinition);
                }
                else if (labelDefinition is SystemLabelDefinition systemLabelDefinition)
                {
                    systemLabels.Add(systemLabelDefinition);
                }
            }

            // Skipping the resolver when there are no system labels also avoids forcing the lazy
            // workbook info fetch.
            if (systemLabels.Count > 0)
            {
                var systemLabelDefinitionResolver = labelDefinitionResolverFactory
                    .CreateSystemLabelDefinitionResolver(workbookRuntimeInfo.Value, reportDate, rounding, lastRefreshDate, dateTimeFormatInfo);
                result.ResolvedSystemLabelDefinitions =
                    systemLabelDefinitionResolver.Resolve(systemLabels.ToArray());
            }

            if (instanceLabels.Count > 0)
            {
                var instanceLabelDefinitionResolver = labelDefinitionResolverFactory
                    .CreateInstanceLabelDefinitionResolver(session);
                result.ResolvedInstanceLabelDefinitions =
                    instanceLabelDefinitionResolver.Resolve(instanceLabels.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Produces labels for parts anchored on a single cell inside the context, pairing each
        /// with the row part and column part at the same row or column, if any.
        /// </summary>
        private IEnumerable<CellResult> GetCellLabels(ICriteriaProvider criteriaProvider, Sheet sheet, IEnumerable<ReportPart> cellParts, IEnumerable<ReportPart> rowParts, IEnumerable<ReportPart> columnParts, HashSet<CellAddress> existingCellValues, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            // Built only on first use; ToDictionary requires one row part per row (and one column
            // part per column), a repeated key throws. Lazy mode false means no thread
            // synchronisation, which fits a single enumerating iterator.
            var rowPartsLookup = new Lazy<Dictionary<int, ReportPart>>(() => rowParts.ToDictionary(n => n.Location.GetCellAddress().Row), false);
            var columnPartsLookup = new Lazy<Dictionary<int, ReportPart>>(() => columnParts.ToDictionary(n => n.Location.GetCellAddress().Column), false);
            foreach (var labelPart in cellParts.Where(part => IsValidPart(part, criteriaProvider)))
            {
                // A missing row or column part leaves the out value null, which
                // ResolveCellLabelValue treats as absent.
                rowPartsLookup.Value.TryGetValue(labelPart.Location.GetCellAddress().Row, out var rowPart);
                columnPartsLookup.Value.TryGetValue(labelPart.Location.GetCellAddress().Column, out var colPart);

                var cellResult = ResolveCellLabelDefinition(labelPart, rowPart, colPart, criteriaProvider, sheet, resolvedLabelDefinitions);
                // A null result means every definition was an element with no value; such a cell
                // is neither yielded nor recorded as filled.
                if (cellResult != null)
                {
                    existingCellValues.Add(cellResult.CellAddress);
                    yield return cellResult;
                }
            }
        }

        /// <summary>
        /// True for label parts whose row and column both lie inside the criteria context.
        /// </summary>
        private static bool IsValidPart(ReportPart part, ICriteriaProvider criteriaProvider)
        {
            return part.Content != null
                && part.Content is ReportLabel
                && criteriaProvider.DoesContextContainRow(part.Location.GetCellAddress().Row)
                && criteriaProvider.DoesContextContainsColumn(part.Location.GetCellAddress().Column);
        }

        private CellResult ResolveCellLabelDefinition(ReportPart labelPart, ReportPart rowPart, ReportPart colPart, ICriteriaProvider criteriaProvider, Sheet sheet, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            var row = labelPart.Location.GetCellAddress().Row;
            var col = labelPart.Location.GetCellAddress().Column;
            var dynamicLabelDefinition = labelPart.Content as ReportLabel;
            var contentValue = ResolveCellLabelValue(dynamicLabelDefinition, rowPart, colPart, criteriaProvider, sheet, resolvedLabelDefinitions);

            if (contentValue == null)
            {
                return null;
            }

            var cellAddress = new CellAddress(row, col);
            return new CellResult(cellAddress, contentValue, true, true);
        }

        /// <summary>
        /// Chooses which framing parts the element resolver sees: both column and row parts (column
        /// first), whichever one exists, or none.
        /// </summary>
        private string ResolveCellLabelValue(ReportLabel dynamicLabelDefinition, ReportPart rowPart, ReportPart colPart, ICriteriaProvider criteriaProvider, Sheet sheet, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            if (rowPart != null &&
                colPart != null)
            {
                return GetDynamicLabelValue(criteriaProvider, sheet, dynamicLabelDefinition, resolvedLabelDefinitions, colPart, rowPart);
            }

            if (rowPart != null ||
                colPart != null)
            {
                return GetDynamicLabelValue(criteriaProvider, sheet, dynamicLabelDefinition, resolvedLabelDefinitions, new[] { rowPart ?? colPart });
            }

            return GetDynamicLabelValue(criteriaProvider, sheet, dynamicLabelDefinition, resolvedLabelDefinitions);
        }

        /// <summary>
        /// Builds the label text by resolving each definition and formatting label.TokenizedText
        /// with the values in definition order, so placeholder {n} takes the value of the n-th
        /// definition.
        /// </summary>
        private string GetDynamicLabelValue(ICriteriaProvider criteriaProvider, Sheet sheet, ReportLabel label, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions, params ReportPart[] parts)
        {
            // A label with no definitions yields an empty string rather than null, so its cell is
            // still written, but cleared.
            if (label.LabelDefinitions.IsNullOrEmpty())
            {
                return string.Empty;
            }

            // Created per label because element values depend on the criteria provider, sheet and
            // framing parts passed in.
            var elementLabelDefinitionResolver = labelDefinitionResolverFactory
                .CreateElementLabelDefinitionResolver(criteriaProvider, elementsProvider, session, reportDate, sheet, parts);
            var resolvedElementLabelDefinition = elementLabelDefinitionResolver.Resolve(label.LabelDefinitions);

            // Set inside the Select lambda; they are only reliable after ToArray below has forced
            // every element.
            var hasValues = false;
            var hasNonEmptyValues = false;

            var result = label.LabelDefinitions.Select(l =>
            {
                string value;
                switch (l.LabelType)
                {
                    case LabelType.Element:
                        // A missing element value stays null. string.Format renders it as empty, so
                        // every placeholder still receives one argument.
                        var elementResult = resolvedElementLabelDefinition.GetLabelDefinitionValue(l);
                        // Joining a one-element array returns that element, so the value is the
                        // element result itself.
                        value = elementResult == null ? null : string.Join(Properties.Resources.LabelValueSeparator, new[] { elementResult });
                        break;
                    case LabelType.System:
                        // The ?. covers a sheet with no system labels, where no resolved result
                        // exists; the value then falls back to empty.
                        value = resolvedLabelDefinitions.ResolvedSystemLabelDefinitions?.GetLabelDefinitionValue(l) ?? string.Empty;
                        break;
                    case LabelType.Instance:
                        value = resolvedLabelDefinitions.ResolvedInstanceLabelDefinitions?.GetLabelDefinitionValue(l) ?? string.Empty;
                        break;
                    default:
                        value = string.Empty;
                        break;
                }

                // Only the element case can produce null, so hasValues stays false only when every
                // definition is an element without a value.
                if (value != null)
                {
                    hasValues = true;
                }

                if (!value.IsNullOrEmpty())
                {
                    hasNonEmptyValues = true;
                }

                return value;
            }).ToArray();

            // Returning null tells callers to produce no cell at all, unlike an empty string which
            // clears the cell.
            if (!hasValues) return null;

            // A leading apostrophe makes the spreadsheet keep the text as typed instead of parsing
            // it, e.g. values ["Sales", ""] with "{0} - {1}" give "'Sales - ". With values [null,
            // ""] nothing is non-empty, so the result is " - " with no apostrophe.
            var leadingApostrophe = hasNonEmptyValues ? "'" : string.Empty;

            // Throws a FormatException if TokenizedText refers to a placeholder index beyond the
            // number of definitions.
            return leadingApostrophe + string.Format(CultureInfo.CurrentCulture, label.TokenizedText, result);
        }

        /// <summary>
        /// Spreads one row label across the columns of the column parts, limited to columns inside
        /// the context whose column properties report criteria; null properties count as no
        /// criteria.
        /// </summary>
        private List<CellResult> ResolveRowLabelDefinition(ReportPart labelPart, IEnumerable<ReportPart> columnParts, ICriteriaProvider criteriaProvider, Sheet sheet, HashSet<CellAddress> existingCellValues, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            var cellResults = new List<CellResult>();
            var row = labelPart.Location.GetCellAddress().Row;
            var dynamicLabelDefinition = labelPart.Content as ReportLabel;
            foreach (var cPart in columnParts)
            {
                var col = cPart.Location.GetCellAddress().Column;
                if (!criteriaProvider.DoesContextContainsColumn(col)) continue;

                if (criteriaProvider.GetColumnProperties(sheet, col)?.HasCriteria ?? false)
                {
                    // Resolved against the column part alone, so element values follow that
                    // column's context.
                    var contentValue = ResolveRowOrColLabelDefinition(criteriaProvider, sheet, dynamicLabelDefinition, cPart, resolvedLabelDefinitions);
                    if (contentValue == null) continue;
                    var cellAddress = new CellAddress(row, cPart.Location.GetCellAddress().Column);
                    // A cell already produced by the cell pass or by an earlier row label is
                    // skipped; adding the address keeps later row labels from producing it too.
                    if (!existingCellValues.Contains(cellAddress))
                    {
                        cellResults.Add(new CellResult(cellAddress, contentValue, true, true));
                        existingCellValues.Add(cellAddress);
                    }
                }
            }
            return cellResults;
        }

        /// <summary>
        /// Mirror of the row pass: spreads one column label across context rows with criteria,
        /// skipping cells already produced by the cell or row pass.
        /// </summary>
        private List<CellResult> ResolveColLabelDefinition(ReportPart labelPart, IEnumerable<ReportPart> rowParts, ICriteriaProvider criteriaProvider, Sheet sheet, HashSet<CellAddress> existingCellValues, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            var cellResults = new List<CellResult>();
            var col = labelPart.Location.GetCellAddress().Column;
            var dynamicLabelDefinition = labelPart.Content as ReportLabel;
            foreach (var rPart in rowParts)
            {
                var row = rPart.Location.GetCellAddress().Row;
                if (!criteriaProvider.DoesContextContainRow(row)) continue;

                // Null row properties are treated as having no criteria, so that row is skipped.
                if (criteriaProvider.GetRowProperties(sheet, row)?.HasCriteria ?? false)
                {
                    var contentValue = ResolveRowOrColLabelDefinition(criteriaProvider, sheet, dynamicLabelDefinition, rPart, resolvedLabelDefinitions);
                    if (contentValue == null) continue;
                    var cellAddress = new CellAddress(rPart.Location.GetCellAddress().Row, col);
                    if (!existingCellValues.Contains(cellAddress))
                    {
                        cellResults.Add(new CellResult(cellAddress, contentValue, true, true));
                    }
                }
            }
            return cellResults;
        }

        /// <summary>
        /// Resolves a row or column label against the single framing part that crosses it.
        /// </summary>
        private string ResolveRowOrColLabelDefinition(ICriteriaProvider criteriaProvider, Sheet sheet, ReportLabel dynamicLabelDefinition, ReportPart part, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            return GetDynamicLabelValue(criteriaProvider, sheet, dynamicLabelDefinition, resolvedLabelDefinitions, part);
        }

        /// <summary>
        /// Carries the bulk-resolved system and instance results; either property stays null when
        /// the sheet has no definitions of that kind.
        /// </summary>
        private class ResolvedSystemAndInstanceLabelDefinitions
        {
            public ResolvedLabelDefinitionResult ResolvedSystemLabelDefinitions { get; set; }
            public ResolvedLabelDefinitionResult ResolvedInstanceLabelDefinitions { get; set; }
        }
    }
}
