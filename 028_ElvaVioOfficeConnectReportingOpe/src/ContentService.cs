/*
 * Builds text captions that describe the report content placed in row or column cells. For each
 * location, the description is built from the criteria's element set: the name of the first
 * element of each dimension type, joined by a separator. An ending marker is added when any type
 * holds more than one element. Descriptions can start from apply results or from sheet locations.
 * The location path resolves the sheet definition's part and then follows the same apply-result
 * path. The two public constructors differ only in where element names come from.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations;

/// <summary>
/// Implements the <see cref="IContentService"/> and <see cref="IContentServiceAsync"/> interfaces.
/// </summary>
public class ContentService : IContentService, IContentServiceAsync
{
    /// <summary>
    /// Used to turn a criteria object into the element set whose identities are described.
    /// </summary>
    private readonly DataInstance dataInstance;
    /// <summary>
    /// The element name source, chosen by which public constructor was used: a session-backed node
    /// lookup or an element-access lookup.
    /// </summary>
    private readonly IElementNameProvider elementNameProvider;
    /// <summary>
    /// Fallback for calendar elements whose identity yields no name from the element name provider.
    /// </summary>
    private readonly ICalendarElementAccessAsync calendarElementAccess;
    private readonly Document document;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentService"/> class.
    /// </summary>
    /// <param name="dataSession">The <see cref="DataSession"/> to use for data access.</param>
    /// <param name="document">The <see cref="Document"/>.</param>
    public ContentService(DataSession dataSession, Document document) : this(
        Throw.IfNull(dataSession, nameof(dataSession)).DataInstance,
        new SessionElementNameProvider(dataSession),
        dataSession.CalendarManager,
        document)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentService"/> class.
    /// </summary>
    /// <param name="dataInstance">The <see cref="DataInstance"/> to use to create <see cref="ReportElementSet"/> instances from <see cref="Criteria"/> instances.</param>
    /// <param name="elementAccess">The <see cref="IReportElementAccess"/> to use to retrieve element details.</param>
    /// <param name="calendarElementAccess">The <see cref="ICalendarElementAccessAsync"/> to use to retrieve <see cref="ReportingCalendarElement"/> details.</param>
    /// <param name="document">The <see cref="Document"/>.</param>
    public ContentService(DataInstance dataInstance, IReportElementAccess elementAccess, ICalendarElementAccessAsync calendarElementAccess, Document document) : this(
        dataInstance,
        new ElementAccessNameProvider(elementAccess),
        calendarElementAccess,
        document)
    {
    }

    /// <summary>
    /// Shared by both public constructors. It stores its arguments as given.
    /// </summary>
    private ContentService(DataInstance dataInstance, IElementNameProvider elementNameProvider, ICalendarElementAccessAsync calendarElementAccess, Document document)
    {
        this.dataInstance = dataInstance;
        this.elementNameProvider = elementNameProvider;
        this.calendarElementAccess = calendarElementAccess;
        this.document = document;
    }

    /// <summary>
    /// Gets the description for the report content defined by the specified application information.
    /// </summary>
    /// <param name="entities">The <see cref="ApplyResultInfo"/> instances that define the report content.</param>
    /// <returns>A <see cref="CellValueItemCollection"/> that contains the text that describes the report content.</returns>
    /// <exception cref="ArgumentException">Thrown when <paramref name="entities"/> is null or empty.</exception>
    public async Task<CellValueItemCollection?> GetDescriptionAsync(IEnumerable<ApplyResultInfo> entities)
    {
        // Both null and empty input raise ArgumentException instead of returning an empty result.
        if (entities.IsNullOrEmpty())
        {
            throw new ArgumentException("Value can't be null or empty.", nameof(entities));
        }

        var aggregator = new CellValueItemAggregator();
        foreach (var entity in entities)
        {
            // No exclusion list is passed, so every element type can contribute to the text.
            var description = await this.GetDescriptionByApplyInfo(entity, null).ConfigureAwait(false);
            // Entities that yield null (not a row or column) or an empty string (no criteria, no
            // element set, no names) add no item.
            if (!string.IsNullOrEmpty(description))
            {
                aggregator.AddItem(GetCellValueItem(description!, entity.Location));
            }
        }

        // Only the first collection the aggregator produces is returned; if it produces none, the
        // result is null.
        return aggregator.GetCellValueItems()?.FirstOrDefault();
    }

    /// <summary>
    /// Gets a description of <see cref="Location"/> instances that define rectangular regions of cells.
    /// </summary>
    /// <param name="locations">The <see cref="Location"/> instances that define each rectangular region of cells</param>
    /// <param name="excludeFromDescriptionTypes">the types of <see cref="Criteria"/> element to exclude from computing a description.</param>
    /// <returns>The description for the specified locations.</returns>
    /// <exception cref="ArgumentException">Thrown when <paramref name="locations"/> is null or empty.</exception>
    public async Task<CellValueItemCollection?> GetDescriptionAsync(IEnumerable<Location> locations, IEnumerable<ReportElementType>? excludeFromDescriptionTypes)
    {
        // Both null and empty input raise ArgumentException, the same as the apply-result
        // overload.
        if (locations.IsNullOrEmpty())
        {
            throw new ArgumentException("Value can't be null or empty.", nameof(locations));
        }

        var aggregator = new CellValueItemAggregator();
        foreach (var location in locations)
        {
            var description = await this.GetDescriptionByLocation(location, excludeFromDescriptionTypes).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(description))
            {
                aggregator.AddItem(GetCellValueItem(description!, location));
            }
        }

        return aggregator.GetCellValueItems()?.FirstOrDefault();
    }

    /// <inheritdoc cref="GetDescriptionAsync(IEnumerable{Location}, IEnumerable{ReportElementType})" />
    public Task<CellValueItemCollection?> GetDescriptionAsync(IEnumerable<Location> locations)
        => GetDescriptionAsync(locations, null);

    private async Task<string?> GetDescriptionByLocation(Location location, IEnumerable<ReportElementType>? excludeFromDescriptionTypes)
    {
        var sheetInfo = LocationHelper.GetSheetInfo(location);
        // A location without sheet info gets an empty description, and the caller's empty-string
        // check skips it.
        if (sheetInfo == null)
        {
            return string.Empty;
        }

        Sheet? sheet = null;
        // An empty sheet key is treated as no registered sheet and is not looked up.
        if (sheetInfo.SheetKey != Guid.Empty)
        {
            sheet = await document.GetSheetAsync(sheetInfo.SheetKey).ConfigureAwait(false);
        }

        if (sheet == null)
        {
            return string.Empty;
        }

        var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
        if (sheetDefinition != null)
        {
            // The criteria of the definition part at this location are wrapped with no group name,
            // so the description comes from the criteria's elements. The part itself is
            // dereferenced without a null check.
            var part = sheetDefinition.GetPart(location);
            return await GetDescriptionByApplyInfo(new ApplyResultInfo
                    {Criteria = part.Criteria, GroupName = null, Location = location}, excludeFromDescriptionTypes).ConfigureAwait(false);
        }

        return string.Empty;
    }

    private static CellValueItem GetCellValueItem(string description, Location location)
    {
        // The item is placed at the location's cell address, and its value is the description
        // text.
        var cellAddress = LocationHelper.GetCellAddress(location);
        return new CellValueItem(cellAddress, new CellValue<string>(description));
    }

    private async Task<string?> GetDescriptionByApplyInfo(ApplyResultInfo entity, IEnumerable<ReportElementType>? excludeFromDescriptionTypes)
    {
        if (entity == null)
        {
            return string.Empty;
        }

        var locationInfoIdentity = LocationHelper.GetTargetLocationInfoIdentity(entity.Location.LocationInfo);
        // Only row or column locations get a description. Other kinds return null rather than an
        // empty string, and both results are skipped by the callers.
        if (!IsRowOrColumn(locationInfoIdentity))
        {
            return null;
        }

        // A group name, when present, is used as the whole description and the criteria are not
        // examined.
        if (!string.IsNullOrEmpty(entity.GroupName))
        {
            return entity.GroupName;
        }

        if (entity.Criteria == null)
        {
            return string.Empty;
        }

        var elementSet = entity.Criteria.GetElementSet(dataInstance);
        if (elementSet == null)
        {
            return string.Empty;
        }

        return await this.GetDescription(elementSet, excludeFromDescriptionTypes).ConfigureAwait(false);
    }

    private async Task<string> GetDescription(ReportElementSet elementSet, IEnumerable<ReportElementType>? excludeFromDescriptionTypes)
    {
        // Only included dimension elements are considered, grouped by element type, and each group
        // contributes at most one label.
        var groupsByType = elementSet
            .ElementIdentities(ReportElementFilterOptions.Include | ReportElementFilterOptions.Dimensions)
            .GroupBy(ei => ei.ElementType);

        // Turned into a set for the per-group checks; a null list means no type is excluded.
        var excludeFromDescriptionTypeSet = excludeFromDescriptionTypes?.ToHashSet();

        var valueLabel = new StringBuilder();
        var appendEllipsis = false;
        foreach (var elementIdentityGroup in groupsByType)
        {
            // An excluded type adds no label and does not affect the ending marker.
            if (excludeFromDescriptionTypeSet?.Contains(elementIdentityGroup.Key) == true)
            {
                continue;
            }

            // Once any non-excluded group has more than one element, the flag stays set. For
            // example, Account {A1, A2} and Period {P1} give "A1name", separator, "P1name", then
            // the ending text.
            if (!appendEllipsis)
            {
                appendEllipsis = elementIdentityGroup.HasMoreThanOneItem();
            }

            // Only the first identity in each type group is named; the rest are represented by the
            // ending marker.
            var firstElementId = elementIdentityGroup.FirstOrDefault();
            if (firstElementId != null!)
            {
                var elementLabel = (await this.elementNameProvider.GetNameAsync(firstElementId).ConfigureAwait(false)) ?? null;
                if (string.IsNullOrEmpty(elementLabel))
                {
                    // fall back to the calendar display text
                    if (firstElementId is ReportingCalendarElementIdentity calendarElementIdentity)
                    {
                        // Calendar identities without a name use the first display text returned.
                        // Other identity types without a name stay empty and are skipped.
                        elementLabel = (await this.calendarElementAccess.GetDisplayTextAsync(new[] { calendarElementIdentity }).ConfigureAwait(false)).AllResults.FirstOrDefault();
                    }
                }

                if (!string.IsNullOrEmpty(elementLabel))
                {
                    // The separator goes only between labels, never before the first one.
                    if (valueLabel.Length > 0)
                    {
                        valueLabel.Append(Strings.ApplyTextElementGroupSeparator);
                    }

                    valueLabel.Append(elementLabel);
                }
            }
        }

        // The marker depends only on group sizes, not on whether any label was added. If no group
        // produced a label, the result is just the ending text.
        if (appendEllipsis)
        {
            valueLabel.Append(Strings.ApplyTextMultipleElementsEndText);
        }

        return valueLabel.ToString();
    }

    private static bool IsRowOrColumn(Identity locationInfoIdentity)
        => locationInfoIdentity == LocationInfo.RowLocationInfoIdentity || locationInfoIdentity == LocationInfo.ColumnLocationInfoIdentity;

    /// <inheritdoc cref="IContentService.GetDescription(IEnumerable{ApplyResultInfo})" />
    public CellValueItemCollection? GetDescription(IEnumerable<ApplyResultInfo> entities) => GetDescriptionAsync(entities).GetAwaiter().GetResult();

    /// <inheritdoc cref="IContentService.GetDescription(IEnumerable{Location})" />
    public CellValueItemCollection? GetDescription(IEnumerable<Location> locations) => GetDescriptionAsync(locations).GetAwaiter().GetResult();

    /// <inheritdoc cref="IContentService.GetDescription(IEnumerable{Location},IEnumerable{ReportElementType})" />
    public CellValueItemCollection? GetDescription(IEnumerable<Location> locations, IEnumerable<ReportElementType> excludeFromDescriptionTypes)
        => GetDescriptionAsync(locations, excludeFromDescriptionTypes).GetAwaiter().GetResult();

    /// <summary>
    /// Common shape for the two ways of resolving an element identity to a display name.
    /// </summary>
    private interface IElementNameProvider
    {
        Task<string?> GetNameAsync(ReportElementIdentity identity);
    }

    private class ElementAccessNameProvider : IElementNameProvider
    {
        private readonly IReportElementAccess elementAccess;

        public ElementAccessNameProvider(IReportElementAccess elementAccess)
        {
            this.elementAccess = elementAccess;
        }

        /// <summary>
        /// A missing element yields a null name, which sends calendar identities to the
        /// display-text fallback.
        /// </summary>
        public async Task<string?> GetNameAsync(ReportElementIdentity identity)
            => (await this.elementAccess.GetElementAsync(identity).ConfigureAwait(false))?.Name;
    }

    private class SessionElementNameProvider : IElementNameProvider
    {
        private readonly ReportElementResultProvider elementResultProvider;

        /// <summary>
        /// The session is passed straight to the result provider without a null check here.
        /// </summary>
        public SessionElementNameProvider(DataSession? session)
        {
            this.elementResultProvider = new ReportElementResultProvider(session);
        }

        public Task<string?> GetNameAsync(ReportElementIdentity identity)
        {
            var reportElementNode = this.elementResultProvider.GetNode(identity);
            // The lookup is synchronous and wrapped in a completed task; a missing node or node
            // value gives a null name.
            return Task.FromResult(reportElementNode?.Value?.Name);
        }
    }
}
