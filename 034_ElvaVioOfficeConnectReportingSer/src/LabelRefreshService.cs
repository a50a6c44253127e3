namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.Reporting.Common;
    using LabelDefinition = ElvaVio.Reporting.Common.LabelDefinition;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Refresh service used to resolve LabelDefinitions on labels in a sheet.
    /// </summary>
    public class LabelRefreshService : ILabelRefreshService
    {
        /// <summary>
        /// Instance that has current session information.
        /// </summary>
        private readonly IInstanceDataAccess session;

        /// <summary>
        /// Gets a collection of Element Result Provider with session information.
        /// </summary>
        private readonly IReportElementResultProvider elementsProvider;

        /// <summary>
        /// Gets current rounding of a document.
        /// </summary>
        private readonly Rounding rounding;

        /// <summary>
        /// Runtime information for the current running document.
        /// </summary>
        private readonly WorkbookRuntimeInfo workbookRuntimeInfo;

        /// <summary>
        /// Gets last report date on the document being refreshed.
        /// </summary>
        private readonly DateTime reportDate;

        /// <summary>
        /// Label definition resolver factory reference.
        /// </summary>
        private readonly ILabelDefinitionResolverFactory labelDefinitionResolverFactory;

        /// <summary>
        /// Date and time format information.
        /// </summary>
        private readonly DateTimeFormatInfo dateTimeFormatInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelRefreshService"/> class.
        /// Constructor.
        /// </summary>
        /// <param name="session">The session to the current instance.</param>
        /// <param name="document">The report document model.</param>
        /// <param name="workbookRuntimeInfo">The runtime workbook information.</param>
        /// <param name="labelDefinitionResolverFactory">The label definition resolver factory.</param>
        /// <param name="dateTimeFormatInfo">Date and Time information.</param>
        public LabelRefreshService(
            IInstanceDataAccess session,
            Document document,
            WorkbookRuntimeInfo workbookRuntimeInfo,
           ILabelDefinitionResolverFactory labelDefinitionResolverFactory,
            DateTimeFormatInfo dateTimeFormatInfo)
        {
            Throw.IfNull(document, nameof(document));
            // The session is checked before it is used to build the element result provider.
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.elementsProvider = new ReportElementResultProvider(this.session);
            this.workbookRuntimeInfo = workbookRuntimeInfo;
            // The report date and rounding are read once here, so every refresh through this
            // instance uses the values from construction time.
            var documentModel = document.GetDefinition<ReportDocumentDefinition>();
            this.reportDate = documentModel.ReportDate;
            this.rounding = documentModel.Options.Rounding;
            this.labelDefinitionResolverFactory = Throw.IfNull(labelDefinitionResolverFactory, nameof(labelDefinitionResolverFactory));
            this.dateTimeFormatInfo = Throw.IfNull(dateTimeFormatInfo, nameof(dateTimeFormatInfo));
        }

        /// <inheritdoc />
        public async Task<IEnumerable<CellResult>> ResolveLabelDefinitionsAsync(Sheet sheet, ICriteriaProvider criteriaProvider, DateTime currentRefreshDate)
        {
            // Passing null for both rows and columns marks this as a full refresh of the sheet.
            return await this.ResolveLabelDefinitionsAsync(sheet, criteriaProvider, null, null, currentRefreshDate).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<IEnumerable<CellResult>> ResolveLabelDefinitionsAsync(
            Sheet sheet,
            ICriteriaProvider criteriaProvider,
            IEnumerable<int> rows,
            IEnumerable<int> columns,
            DateTime currentRefreshDate)
        {
            Throw.IfNull(sheet, nameof(sheet));
            Throw.IfNull(criteriaProvider, nameof(criteriaProvider));

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // A call without row and column filters is a full refresh, so placeholders use the
            // date of this refresh. A partial refresh of chosen rows or columns keeps the sheet's
            // last refresh time, so its dates match the cells that are not redrawn.
            var lastRefreshDate = rows == null && columns == null ? currentRefreshDate : sheetDefinition.LastRefreshTime;

            var rowParts = sheetDefinition.GetParts(LocationInfo.RowLocationInfoIdentity);
            var columnParts = sheetDefinition.GetParts(LocationInfo.ColumnLocationInfoIdentity);
            var cellParts = sheetDefinition.GetParts(LocationInfo.CellLocationInfoIdentity);

            // Shared across all three passes. It holds every address already given a result, so a
            // single address never gets more than one result from the cell and row passes, and the
            // column pass never repeats an address they filled.
            var existingCellValues = new HashSet<CellAddress>();
            var resolvedLabelDefinitions = await this.GetResolvedSystemAndInstanceLabelDefinitions(sheetDefinition, lastRefreshDate).ConfigureAwait(false);

            var results = new List<CellResult>();
            // Cell labels must be resolved before row and column labels. Each cell result is
            // recorded in existingCellValues, and the row and column passes skip those addresses,
            // so a label set on the cell itself wins over one inherited from its row or column.
            results.AddRange(await this.GetCellLabels(criteriaProvider, sheet, cellParts, rowParts, columnParts, existingCellValues, resolvedLabelDefinitions).ConfigureAwait(false));

            // Only rows within the current context are refreshed. On a partial refresh this limits
            // the work to the requested rows.
            foreach (var rowPart in rowParts.Where(part => part.Content is ReportLabel && criteriaProvider.DoesContextContainRow(part.Location.GetCellAddress().Row)))
            {
                // Row labels run before column labels. ResolveRowLabelDefinition adds its
                // addresses to existingCellValues, so where a labelled row meets a labelled column
                // the row label's text is the one kept.
                results.AddRange(await this.ResolveRowLabelDefinition(rowPart, columnParts, criteriaProvider, sheet, existingCellValues, resolvedLabelDefinitions).ConfigureAwait(false));
            }

            foreach (var columnPart in columnParts.Where(part => part.Content is ReportLabel && criteriaProvider.DoesContextContainsColumn(part.Location.GetCellAddress().Column)))
            {
                results.AddRange(await this.ResolveColLabelDefinition(columnPart, rowParts, criteriaProvider, sheet, existingCellValues, resolvedLabelDefinitions).ConfigureAwait(false));
            }

            return results;
        }

        /// <summary>
        /// Gets resolved label definitions for system and instance definition contents.
        /// </summary>
        /// <param name="sheetDefinition">The definition of a sheet.</param>
        /// <param name="lastRefreshDate">Date when last refresh has occurred.</param>
        /// <returns>Resolved label definitions for system and instance resolved different resolvers.</returns>
        private async Task<ResolvedSystemAndInstanceLabelDefinitions> GetResolvedSystemAndInstanceLabelDefinitions(ReportSheetDefinition sheetDefinition, DateTime lastRefreshDate)
        {
            var resolvedLabelDefinitions = new ResolvedSystemAndInstanceLabelDefinitions();
            // Definitions are gathered into sets so one used by several labels is resolved once,
            // as far as the type's equality treats them as the same.
            var instanceLabelDefinitions = new HashSet<InstanceLabelDefinition>();
            var systemLabelDefinitions = new HashSet<SystemLabelDefinition>();
            var parts = sheetDefinition.GetParts();
            var labelDefinitions = from labelPart in parts
                                   where labelPart.Content is ReportLabel
                                   select (labelPart.Content as ReportLabel) into dynamicLabel
                                   where dynamicLabel.LabelDefinitions != null
                                   from def in dynamicLabel.LabelDefinitions
                                   select def;
            foreach (var labelDef in labelDefinitions)
            {
                if (labelDef is InstanceLabelDefinition instanceLabel)
                {
                    instanceLabelDefinitions.Add(instanceLabel);
                }
                else if (labelDef is SystemLabelDefinition systemLabel)
                {
                    systemLabelDefinitions.Add(systemLabel);
                }
            }

            // A resolver is created and called only when at least one definition of its kind
            // exists, which avoids a resolver call for sheets that have none.
            if (systemLabelDefinitions.Count > 0)
            {
                var systemLabelDefinitionResolver = this.labelDefinitionResolverFactory.CreateSystemLabelDefinitionResolver(this.workbookRuntimeInfo, this.reportDate, this.rounding, lastRefreshDate, this.dateTimeFormatInfo);
                resolvedLabelDefinitions.ResolvedSystemLabelDefinitions = await systemLabelDefinitionResolver.ResolveAsync(systemLabelDefinitions.ToArray()).ConfigureAwait(false);
            }

            if (instanceLabelDefinitions.Count > 0)
            {
                // Instance values depend only on the session, not on row or column filters, so
                // they are resolved once for the whole sheet.
                var instanceLabelDefinitionResolver = this.labelDefinitionResolverFactory.CreateInstanceLabelDefinitionResolver(this.session);
                resolvedLabelDefinitions.ResolvedInstanceLabelDefinitions = await instanceLabelDefinitionResolver.ResolveAsync(instanceLabelDefinitions.ToArray()).ConfigureAwait(false);
            }

            return resolvedLabelDefinitions;
        }

        /// <summary>
        /// Gets the resolved labels of the cell parts.
        /// </summary>
        /// <param name="criteriaProvider">The criteria provider to use.</param>
        /// <param name="sheet">The sheet that contains label.</param>
        /// <param name="cellParts">The cell part collection.</param>
        /// <param name="rowParts">The row part collection.</param>
        /// <param name="columnParts">The column part collection.</param>
        /// <param name="existingCellValues">The existing cell values.</param>
        /// <param name="resolvedLabelDefinitions">The resolved label definitions.</param>
        /// <returns>Task that has a collection of Cell Result.</returns>
        private async Task<List<CellResult>> GetCellLabels(
            ICriteriaProvider criteriaProvider,
            Sheet sheet,
            IEnumerable<ReportPart> cellParts,
            IEnumerable<ReportPart> rowParts,
            IEnumerable<ReportPart> columnParts,
            HashSet<CellAddress> existingCellValues,
            ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            if (!cellParts.Any())
            {
                return new List<CellResult>();
            }

            // Labels at the intersection of rows and columns need the row part and column part of the cell, so lookups by row and column are built.
            var rowPartsLookup = new Lazy<Dictionary<int, ReportPart>>(() => rowParts.ToDictionary(n => n.Location.GetCellAddress().Row));
            var columnPartsLookup = new Lazy<Dictionary<int, ReportPart>>(() => columnParts.ToDictionary(n => n.Location.GetCellAddress().Column));
            var results = new List<CellResult>();
            foreach (var cellPart in cellParts.Where(part => IsValidPart(part, criteriaProvider)))
            {
                var cellAddress = cellPart.Location.GetCellAddress();

                // Take a read on lazy loaded lookups.
                rowPartsLookup.Value.TryGetValue(cellAddress.Row, out var rowPart);
                columnPartsLookup.Value.TryGetValue(cellAddress.Column, out var colPart);

                var cellResult = await this.ResolveCellLabelDefinition(cellPart, rowPart, colPart, criteriaProvider, sheet, resolvedLabelDefinitions).ConfigureAwait(false);
                // A null result means no text was produced for this cell. Only cells that do get a
                // result are recorded, so the row and column passes may still fill the others.
                if (cellResult != null)
                {
                    existingCellValues.Add(cellResult.CellAddress);
                    results.Add(cellResult);
                }
            }

            return results;
        }

        /// <summary>
        /// This method will check to make sure this is valid part.
        /// </summary>
        /// <param name="part">The part to check for validation.</param>
        /// <param name="criteriaProvider">The criteria provider to use.</param>
        /// <returns>Return boolean indicating the validation of cell.</returns>
        private static bool IsValidPart(ReportPart part, ICriteriaProvider criteriaProvider)
        {
            // A cell label is resolved only when both its row and its column are in the current
            // criteria context.
            return part.Content is ReportLabel && criteriaProvider.DoesContextContainRow(part.Location.GetCellAddress().Row) && criteriaProvider.DoesContextContainsColumn(part.Location.GetCellAddress().Column);
        }

        /// <summary>
        /// Resolve Cell label definition.
        /// </summary>
        /// <param name="labelPart">The label definition for a cell.</param>
        /// <param name="rowPart">The resolved row label.</param>
        /// <param name="colPart">The resolved column label.</param>
        /// <param name="criteriaProvider">The criteria provider to use.</param>
        /// <param name="sheet">The sheet that has referenced label/part.</param>
        /// <param name="resolvedLabelDefinitions">The resolved label definitions.</param>
        /// <returns>Cell label result.</returns>
        private async Task<CellResult> ResolveCellLabelDefinition(ReportPart labelPart, ReportPart rowPart, ReportPart colPart, ICriteriaProvider criteriaProvider, Sheet sheet, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            var rowNumber = labelPart.Location.GetCellAddress().Row;
            var columnNumber = labelPart.Location.GetCellAddress().Column;

            var dynamicLabelDefinition = labelPart.Content as ReportLabel;

            // Resolve all label definitions
            var resolvedValues = await this.ResolveCellLabelValue(dynamicLabelDefinition, rowPart, colPart, criteriaProvider, sheet, resolvedLabelDefinitions).ConfigureAwait(false);

            // A null value gives no result, so the cell is left as it was.
            return resolvedValues != null ? new CellResult(new CellAddress(rowNumber, columnNumber), resolvedValues, true, true) : null;
        }

        /// <summary>
        /// Resolve Cell label value.
        /// </summary>
        /// <param name="dynamicLabelDefinition">The Dynamic Label Definition to resolve.</param>
        /// <param name="rowPart">The resolved row label.</param>
        /// <param name="colPart">The resolved column label.</param>
        /// <param name="criteriaProvider">The criteria provider to use.</param>
        /// <param name="sheet">The sheet that has referenced label/part.</param>
        /// <param name="resolvedLabelDefinitions">The collection of resolved label definition.</param>
        /// <returns>Cell label result value.</returns>
        private async Task<string> ResolveCellLabelValue(ReportLabel dynamicLabelDefinition, ReportPart rowPart, ReportPart colPart, ICriteriaProvider criteriaProvider, Sheet sheet, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            if (rowPart != null && colPart != null)
            {
                // Both the column part and the row part are passed, column first, so an element is
                // resolved against both filters at the intersection.
                return await this.GetDynamicLabelValue(criteriaProvider, sheet, dynamicLabelDefinition, resolvedLabelDefinitions, colPart, rowPart).ConfigureAwait(false);
            }
            else if (rowPart != null || colPart != null)
            {
                // With only one side present, that part alone gives the context.
                return await this.GetDynamicLabelValue(criteriaProvider, sheet, dynamicLabelDefinition, resolvedLabelDefinitions, rowPart ?? colPart).ConfigureAwait(false);
            }
            else
            {
                // Without a row or column part, elements are resolved against the sheet criteria
                // alone.
                return await this.GetDynamicLabelValue(criteriaProvider, sheet, dynamicLabelDefinition, resolvedLabelDefinitions).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This will resolve the dynamic label definitions.
        /// </summary>
        /// <param name="criteriaProvider">The criteria provider to use.</param>
        /// <param name="sheet">The sheet that has referenced label/part.</param>
        /// <param name="label">The Label to be resolved.</param>
        /// <param name="resolvedLabelDefinitions">The resolved label definitions to be reused.</param>
        /// <param name="parts">The parts context for the label definition.</param>
        /// <returns>Returns the resolved dynamic label definition as a string.</returns>
        private async Task<string> GetDynamicLabelValue(ICriteriaProvider criteriaProvider, Sheet sheet, ReportLabel label, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions, params ReportPart[] parts)
        {
            // A label with no definitions resolves to an empty string. It is not null, so the cell
            // still gets a result, with empty text.
            if (label.LabelDefinitions.IsNullOrEmpty())
            {
                return string.Empty;
            }

            // Element and instance need to be resolved against current criteria (fixed filters) to be correct
            var resolvedElementLabelDefinitionResolver = this.labelDefinitionResolverFactory.CreateElementLabelDefinitionResolver(criteriaProvider, this.elementsProvider, this.session, this.reportDate, sheet, parts);
            var resolvedElementLabelDefinition = await resolvedElementLabelDefinitionResolver.ResolveAsync(label.LabelDefinitions).ConfigureAwait(false);

            bool hasValues = false;
            bool hasNonEmptyValues = false;
            var definitionValues = label.LabelDefinitions.Select(l =>
            {
                string values;
                switch (l.LabelType)
                {
                    case LabelType.Element:
                        var elementValue = resolvedElementLabelDefinition.GetLabelDefinitionValue(l);
                        // Joining a one-item array returns that item unchanged, so the separator
                        // never appears here. A missing element value stays null.
                        values = elementValue == null ? null : string.Join(Strings.LabelValueSeparator, new[] { elementValue });
                        break;
                    case LabelType.System:
                        // The system and instance results are null when the sheet had no
                        // definitions of that kind, because no resolver was run. The
                        // null-conditional access turns that case into empty text.
                        values = resolvedLabelDefinitions.ResolvedSystemLabelDefinitions?.GetLabelDefinitionValue(l) ?? string.Empty;
                        break;
                    case LabelType.Instance:
                        values = resolvedLabelDefinitions.ResolvedInstanceLabelDefinitions?.GetLabelDefinitionValue(l) ?? string.Empty;
                        break;
                    default:
                        values = string.Empty;
                        break;
                }

                if (values != null)
                {
                    hasValues = true;
                }

                if (!values.IsNullOrEmpty())
                {
                    hasNonEmptyValues = true;
                }

                return values;
            }).ToArray();

            if (!hasValues)
            {
                return null;
            }

            // A leading apostrophe is added only when at least one placeholder produced text, so
            // the result is taken as literal text rather than a number or formula. When every
            // value is empty, the text goes out as formatted, with no prefix.
            var escapeCharStr = hasNonEmptyValues ? "'" : string.Empty;
            // TokenizedText holds indexed placeholders that follow the order of LabelDefinitions.
            // For example, "Sales {0} {1}" with values "East" and "Q1" gives "'Sales East Q1". A
            // placeholder index beyond the number of definitions makes string.Format throw a
            // FormatException.
            return escapeCharStr + string.Format(CultureInfo.CurrentCulture, label.TokenizedText, definitionValues);
        }

        /// <summary>
        /// Resolve the cell label for a row.
        /// </summary>
        /// <param name="labelPart">The label definition for a cell.</param>
        /// <param name="columnParts">The parts for the columns.</param>
        /// <param name="criteriaProvider">The criteria provider to use.</param>
        /// <param name="sheet">The sheet for which content to be refreshed.</param>
        /// <param name="existingCellValues">The existing cell values on the sheet.</param>
        /// <param name="resolvedLabelDefinitions">The resolved label definitions.</param>
        /// <returns>Cell label result.</returns>
        private async Task<List<CellResult>> ResolveRowLabelDefinition(ReportPart labelPart, IEnumerable<ReportPart> columnParts, ICriteriaProvider criteriaProvider, Sheet sheet, HashSet<CellAddress> existingCellValues, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            var result = new List<CellResult>();
            var rowNumber = labelPart.Location.GetCellAddress().Row;
            var label = labelPart.Content as ReportLabel;
            foreach (var colPart in columnParts)
            {
                var colNumber = colPart.Location.GetCellAddress().Column;
                if (criteriaProvider.DoesContextContainsColumn(colNumber))
                {
                    var properties = criteriaProvider.GetColumnProperties(sheet, colNumber);
                    // A row label is written only into columns that carry criteria of their own. A
                    // column with no properties counts as having none.
                    if (properties?.HasCriteria ?? false)
                    {
                        var value = await this.ResolveRowOrColLabelDefinition(criteriaProvider, sheet, label, colPart, resolvedLabelDefinitions).ConfigureAwait(false);
                        if (value != null)
                        {
                            var cellAddress = new CellAddress(rowNumber, colPart.Location.GetCellAddress().Column);
                            // Addresses already given a result by a cell label or an earlier row
                            // label are left unchanged.
                            if (!existingCellValues.Contains(cellAddress))
                            {
                                result.Add(new CellResult(cellAddress, value, true, true));
                                // Recording the address here lets the column pass skip it.
                                existingCellValues.Add(cellAddress);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolve the cell label for a column.
        /// </summary>
        /// <param name="labelPart">The label definition for a cell.</param>
        /// <param name="rowParts">The parts for the rows.</param>
        /// <param name="criteriaProvider">The criteria provider to use.</param>
        /// <param name="sheet">The sheet for which content to be refreshed.</param>
        /// <param name="existingCellValues">The existing cell values on the sheet.</param>
        /// <param name="resolvedLabelDefinitions">The resolved label definitions.</param>
        /// <returns>Cell label result.</returns>
        private async Task<List<CellResult>> ResolveColLabelDefinition(ReportPart labelPart, IEnumerable<ReportPart> rowParts, ICriteriaProvider criteriaProvider, Sheet sheet, HashSet<CellAddress> existingCellValues, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            var result = new List<CellResult>();
            var columnNumber = labelPart.Location.GetCellAddress().Column;
            var label = labelPart.Content as ReportLabel;
            foreach (var rowPart in rowParts)
            {
                var rowNumber = rowPart.Location.GetCellAddress().Row;
                if (criteriaProvider.DoesContextContainRow(rowNumber))
                {
                    var properties = criteriaProvider.GetRowProperties(sheet, rowNumber);
                    // A column label is written only into rows that carry criteria of their own. A
                    // row with no properties counts as having none.
                    if (properties?.HasCriteria ?? false)
                    {
                        var value = await this.ResolveRowOrColLabelDefinition(criteriaProvider, sheet, label, rowPart, resolvedLabelDefinitions).ConfigureAwait(false);
                        if (value != null)
                        {
                            var cellAddress = new CellAddress(rowPart.Location.GetCellAddress().Row, columnNumber);
                            // Addresses already given a result by a cell or row label are left
                            // unchanged.
                            if (!existingCellValues.Contains(cellAddress))
                            {
                                result.Add(new CellResult(cellAddress, value, true, true));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolve row or column level label.
        /// </summary>
        /// <param name="criteriaProvider">The criteria provider to use.</param>
        /// <param name="sheet">the sheet reference from the report document.</param>
        /// <param name="dynamicLabelDefinition">The Label definition for label on cell.</param>
        /// <param name="part">The report part.</param>
        /// <param name="resolvedLabelDefinitions">Resolved Label definitions.</param>
        /// <returns>Task that has cell label definition resolved.</returns>
        private async Task<string> ResolveRowOrColLabelDefinition(ICriteriaProvider criteriaProvider, Sheet sheet, ReportLabel dynamicLabelDefinition, ReportPart part, ResolvedSystemAndInstanceLabelDefinitions resolvedLabelDefinitions)
        {
            return await this.GetDynamicLabelValue(criteriaProvider, sheet, dynamicLabelDefinition, resolvedLabelDefinitions, part).ConfigureAwait(false);
        }

        /// <summary>
        /// Class to store resolved system and instance label definitions.
        /// </summary>
        private sealed class ResolvedSystemAndInstanceLabelDefinitions
        {
            /// <summary>
            /// Gets or sets the resolved system label definitions.
            /// </summary>
            public ResolvedLabelDefinitionResult ResolvedSystemLabelDefinitions { get; set; }

            /// <summary>
            /// Gets or sets the resolved instance label definitions.
            /// </summary>
            public ResolvedLabelDefinitionResult ResolvedInstanceLabelDefinitions { get; set; }
        }
    }
}
