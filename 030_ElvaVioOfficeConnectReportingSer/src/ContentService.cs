/*
 * Builds text descriptions for report row and column locations and wraps them as text cell values.
 * Each public GetDescription overload walks its inputs and gets a description either straight from
 * an ApplyResultInfo or, for a Location, from the criteria of the report part found through the
 * sheet's report definition. Non-empty descriptions go into a CellValueItemAggregator, and only
 * the first collection it yields is returned. A description is the entity's group name when one is
 * set; otherwise it names the first element of each element type in the criteria's element set,
 * using the shared result provider or the calendar manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using Location = ElvaVio.OfficeConnect.Locations.Location;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	public class ContentService : IContentService
	{
		private readonly DataInstance dataInstance;
		/// <summary>
		/// Built once from the data session and reused for every node lookup in the private
		/// GetDescription.
		/// </summary>
		private readonly IReportElementResultProvider cache;
		private readonly CalendarManager calendarManager;
		private readonly OfficeConnect.DocumentModel.Document document;

		public ContentService(DataSession dataSession, OfficeConnect.DocumentModel.Document document)
		{
			if (dataSession == null)
			{
				throw new ArgumentNullException(nameof(dataSession));
			}

			dataInstance = dataSession.DataInstance;
			cache = new ReportElementResultProvider(dataSession);
			calendarManager = dataSession.CalendarManager;
			this.document = document ?? throw new ArgumentNullException(nameof(document));
		}

		/// <summary>
		/// Throws on null or empty input. An entity whose description is null or empty adds
		/// nothing, so the result is null when the aggregator yields no collection.
		/// </summary>
		public CellValueItemCollection GetDescription(IEnumerable<ApplyResultInfo> entities)
		{
			if (entities.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(entities));
			}

			var aggregator = new CellValueItemAggregator();
			foreach (var entity in entities)
			{
				string description = GetDescriptionByApplyInfo(entity, null);
				if (!string.IsNullOrEmpty(description))
				{
					aggregator.AddItem(GetCellValueItem(description, entity.Location));
				}
			}

			var cellValueItems = aggregator.GetCellValueItems();
			return cellValueItems?.FirstOrDefault();
		}

		/// <summary>
		/// A null exclusion list means no element type is skipped.
		/// </summary>
		public CellValueItemCollection GetDescription(IEnumerable<Location> locations, IEnumerable<ReportElementType> excludeFromDescriptionTypes)
		{
			if (locations.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(locations));
			}

			var aggregator = new CellValueItemAggregator();
			foreach (var location in locations)
			{
				string description = GetDescriptionByLocation(location, excludeFromDescriptionTypes);
				if (!string.IsNullOrEmpty(description))
				{
					aggregator.AddItem(GetCellValueItem(description, location));
				}
			}

			var cellValueItems = aggregator.GetCellValueItems();
			return cellValueItems?.FirstOrDefault();
		}

		public CellValueItemCollection GetDescription(IEnumerable<Location> locations)
		{
			return GetDescription(locations, null);
		}

		private string GetDescriptionByLocation(Location location, IEnumerable<ReportElementType> excludeFromDescriptionTypes)
		{
			// A location with no sheet info, an empty sheet key, or a sheet key not found in the
			// document gets an empty description.
			SheetInfo sheetInfo = LocationHelper.GetSheetInfo(location);
			if (sheetInfo == default(SheetInfo))
			{
				return string.Empty;
			}

			Sheet sheet = null;
			if (sheetInfo.SheetKey != Guid.Empty)
			{
				sheet = document.GetSheet(sheetInfo.SheetKey);
			}

			if (sheet == null)
			{
				return string.Empty;
			}

			// Only report sheets yield a description. A null part gives null criteria, which
			// GetDescriptionByApplyInfo turns into an empty string.
			var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			if (sheetDefinition != null)
			{
				ReportPart part = sheetDefinition.GetPart(location);
				// GroupName is left null so the description always comes from the part's criteria.
				return GetDescriptionByApplyInfo(new ApplyResultInfo { Criteria = part?.Criteria, GroupName = null, Location = location }, excludeFromDescriptionTypes);
			}

			return string.Empty;
		}

		private static CellValueItem GetCellValueItem(string description, Location location)
		{
			CellAddress cellAddress = PartDescription.GetCellAddress(LocationHelper.GetCellAddress(location));
			return new CellValueItem(cellAddress, new CellValue<string>(description), CellFormatting.Text);
		}

		private string GetDescriptionByApplyInfo(ApplyResultInfo entity, IEnumerable<ReportElementType> excludeFromDescriptionTypes)
		{
			if (entity == null)
			{
				return string.Empty;
			}

			// Only row and column locations are described. Any other target returns null, which
			// the callers skip just as they skip an empty string.
			var targetIdentity = LocationHelper.GetTargetLocationInfoIdentity(entity.Location.LocationInfo);
			if (!IsRowOrColumn(targetIdentity))
			{
				return null;
			}

			// A group name takes precedence over names derived from the criteria.
			if (!string.IsNullOrEmpty(entity.GroupName))
			{
				return entity.GroupName;
			}

			if (entity.Criteria == null)
			{
				return string.Empty;
			}

			ReportElementSet elementSet = entity.Criteria.GetElementSet(dataInstance);
			if (elementSet == null)
			{
				return string.Empty;
			}

			return GetDescription(elementSet, cache, excludeFromDescriptionTypes);
		}

		/// <summary>
		/// For example, if an Account group holds two identities and a Period group holds one, the
		/// result is the first account's name, then the group separator, then the period name, then
		/// the multiple-elements end text.
		/// </summary>
		private string GetDescription(ReportElementSet elementSet, IReportElementResultProvider cache, IEnumerable<ReportElementType> excludeFromDescriptionTypes)
		{
			// Filter-only elements are left out before grouping by element type.
			var groups = elementSet.ElementIdentities(ReportElementFilterOptions.ExcludeFilterOnly).GroupBy(ei => ei.ElementType);
			var excludedTypes = excludeFromDescriptionTypes?.ToHashSet();
			var description = new StringBuilder();
			bool hasMultipleElements = false;

			foreach (var group in groups)
			{
				if (excludedTypes?.Contains(group.Key) == true)
				{
					continue;
				}

				if (!hasMultipleElements)
				{
					// Once set, the flag stays set. It is checked before any name lookup, so a
					// group with several items marks the result even if no name is found for it.
					hasMultipleElements = group.HasMoreThanOneItem();
				}

				ReportElementIdentity firstIdentity = group.FirstOrDefault();
				if (firstIdentity == null)
				{
					continue;
				}

				ReportElementNode node = cache.GetNode(firstIdentity);
				string name = null;
				if (node != null)
				{
					name = node.Value.Name;
				}

				// A calendar identity with no node name falls back to the calendar manager's
				// display text.
				if (string.IsNullOrEmpty(name) && firstIdentity is ReportingCalendarElementIdentity calendarIdentity)
				{
					name = calendarManager.GetDisplayText(calendarIdentity);
				}

				if (!string.IsNullOrEmpty(name))
				{
					// The separator goes only between names, so a group without a name leaves no
					// empty slot.
					if (description.Length > 0)
					{
						description.Append(Strings.ApplyTextElementGroupSeparator);
					}

					description.Append(name);
				}
			}

			if (hasMultipleElements)
			{
				description.Append(Strings.ApplyTextMultipleElementsEndText);
			}

			return description.ToString();
		}

		private static bool IsRowOrColumn(Identity locationInfoIdentity)
		{
			return locationInfoIdentity == LocationInfo.RowLocationInfoIdentity || locationInfoIdentity == LocationInfo.ColumnLocationInfoIdentity;
		}
	}
}
