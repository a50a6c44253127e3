/*
 * Builds the groups of label definitions that can be offered for a document: system labels, labels
 * of the data instance, and labels of each report element type found in criteria at user,
 * workbook, sheet, column, row and cell level. GetLabelTypes checks its argument at once and
 * returns a lazy iterator, so groups are built only as the caller enumerates them. Every label
 * text passes through one name set per enumeration, and a numeric suffix is added on a clash so
 * texts stay unique across all groups. Element types are looked up in the element result fetched
 * once at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class LabelDefinitionProvider : ILabelDefinitionProvider
    {
        private readonly DataSession dataSession;
        /// <summary>
        /// Fetched once in the constructor; every element-type and resolved-type lookup below uses
        /// this snapshot instead of asking the session again.
        /// </summary>
        private readonly ReportElementResult reportElementResult;

        public LabelDefinitionProvider(DataSession dataSession)
        {
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            reportElementResult = this.dataSession.GetElements();
        }

        public IEnumerable<LabelTypeInfo> GetLabelTypes(Document document, ICriteriaProvider criteriaProvider)
        {
            // The check sits here, outside the iterator method, so a null provider throws when
            // GetLabelTypes is called rather than at first enumeration.
            if (criteriaProvider == null)
            {
                throw new ArgumentNullException(nameof(criteriaProvider));
            }

            return GetLabelTypesIterator(document, criteriaProvider);
        }

        private IEnumerable<LabelTypeInfo> GetLabelTypesIterator(Document document, ICriteriaProvider criteriaProvider)
        {
            // Created per enumeration: enumerating the result again starts with an empty set, so
            // names are unique within one pass only.
            HashSet<string> labelDefinitionNames = new HashSet<string>();
            string GetNextLabelDefinitionText(LabelDefinition labelDefinition)
            {
                string name = GetLabelDefinitionText(labelDefinition);
                int suffix = 0;
                // Example: if the base text for a label is already taken, suffix 1 is tried, then
                // 2, and so on until Add succeeds; earlier groups keep their unsuffixed names.
                while (!labelDefinitionNames.Add(name))
                {
                    suffix++;
                    name = GetLabelDefinitionText(labelDefinition, suffix);
                }

                return name;
            }

            var systemLabelDefinitions = new List<LabelDefinitionInfo>();
            foreach (var label in Enum.GetValues(typeof(SystemLabel)).OfType<SystemLabel>())
            {
                var labelDefinition = new SystemLabelDefinition(label);
                systemLabelDefinitions.Add(new LabelDefinitionInfo(GetNextLabelDefinitionText(labelDefinition), labelDefinition));
            }

            // The system group is yielded first, so system labels claim their plain names before
            // instance and element labels are named.
            yield return new LabelTypeInfo(Strings.SystemVariable, systemLabelDefinitions);

            // The instance group is produced only when the data instance supports at least one
            // label.
            if (dataSession.DataInstance.SupportedLabels.Any())
            {
                string instanceLabelType = dataSession.DataInstance.LabelCategoryName;
                List<LabelDefinitionInfo> instanceLabelDefinitions = dataSession.DataInstance.SupportedLabels
                    .Cast<InstanceLabelDefinition>()
                    .Select(label => new LabelDefinitionInfo(GetNextLabelDefinitionText(label), label))
                    .ToList();

                yield return new LabelTypeInfo(instanceLabelType, instanceLabelDefinitions);
            }

            // workbook criteria
            var elementTypes = new HashSet<ReportElementType>(GetElementTypesFromCriteria(dataSession, criteriaProvider.UserDefaultCriteria));
            // Without a document only the user default criteria contribute; workbook and sheet
            // criteria are gathered only when a document is given.
            if (document != null)
            {
                elementTypes.UnionWith(GetElementTypesFromCriteria(dataSession, criteriaProvider.BookCriteria));
                if (document?.Sheets != null)
                {
                    foreach (var sheet in document.Sheets)
                    {
                        elementTypes.UnionWith(GetSheetReportElementTypes(sheet, criteriaProvider));
                    }
                }
            }

            // Only the first account-kind type met while walking the set yields a group; later
            // account types are skipped, so account labels appear once. Which one comes first
            // depends on the set's enumeration order.
            bool hasAnyAccounts = false;
            foreach (var elementType in elementTypes)
            {
                var resolvedType = reportElementResult.GetResolvedElementType(elementType);
                // Types that no longer resolve are skipped without a group.
                if (resolvedType == null) continue;

                if (resolvedType.KnownElementType == KnownElementType.Account)
                {
                    if (hasAnyAccounts)
                    {
                        continue;
                    }

                    hasAnyAccounts = true;
                }

                var elementLabelDefinitions = new List<LabelDefinitionInfo>();
                foreach (var labelDefinition in elementType.SupportedLabels)
                {
                    elementLabelDefinitions.Add(new LabelDefinitionInfo(GetNextLabelDefinitionText(labelDefinition), labelDefinition));
                }

                yield return new LabelTypeInfo(resolvedType.Name, elementLabelDefinitions);
            }

        }

        /// <summary>
        /// Derives the visible text for one label by its label type; a suffix is appended to the
        /// base name before formatting, e.g. a system display text "Date" with suffix 2 becomes
        /// "Date2" and is then wrapped by LabelTagFormat. Unknown label types give an empty string.
        /// </summary>
        private string GetLabelDefinitionText(LabelDefinition labelDefinition, int? suffix = null)
        {
            if (labelDefinition == null)
            {
                throw new ArgumentNullException(nameof(labelDefinition));
            }

            string baseName = string.Empty;
            switch (labelDefinition.LabelType)
            {
                case LabelType.SystemVariable:
                    baseName = (labelDefinition as SystemLabelDefinition)?.DisplayText;
                    return GetFormattedLabelText(suffix == null ? baseName : baseName + suffix);
                case LabelType.ElementLabel:
                    // Element labels are formatted from both the element type name and the label
                    // name, unlike the other two kinds.
                    return GetElementLabelFullName(labelDefinition as ReportElementLabelDefinition, suffix);
                case LabelType.InstanceLabel:
                    baseName = dataSession.DataInstance.GetLabelDisplayName((labelDefinition as InstanceLabelDefinition).Id);
                    return GetFormattedLabelText(suffix == null ? baseName : baseName + suffix);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gathers element types from a sheet's column, row and cell criteria and from its report
        /// sheet definition. The async providers are blocked on with GetAwaiter().GetResult(), so
        /// this runs synchronously on the enumerating thread and their exceptions surface
        /// unwrapped. A null sheet gives an empty set.
        /// </summary>
        private HashSet<ReportElementType> GetSheetReportElementTypes(Sheet sheet, ICriteriaProvider criteriaProvider)
        {
            var elementTypes = new HashSet<ReportElementType>();
            if (sheet != null)
            {
                foreach (var columnCoordinate in criteriaProvider.ColumnPropertiesAsync(sheet).GetAwaiter().GetResult())
                {
                    elementTypes.UnionWith(GetElementTypesFromCriteria(dataSession, columnCoordinate.Criteria));
                }

                foreach (var rowCoordinate in criteriaProvider.RowPropertiesAsync(sheet).GetAwaiter().GetResult())
                {
                    elementTypes.UnionWith(GetElementTypesFromCriteria(dataSession, rowCoordinate.Criteria));
                }

                foreach (var cellCoordinate in criteriaProvider.CellPropertiesAsync(sheet).GetAwaiter().GetResult())
                {
                    elementTypes.UnionWith(GetElementTypesFromCriteria(dataSession, cellCoordinate.Criteria));
                }

                elementTypes.UnionWith(GetElementTypesFromCriteria(dataSession, sheet.GetOrCreateReportSheetDefinition().Criteria));
            }

            return elementTypes;
        }

        /// <summary>
        /// Null criteria yields nothing. If the identity's type id is known to the element result,
        /// the resolved type is yielded when it has labels; otherwise it is yielded only when it
        /// resolves to an account type with labels. Types without labels never reach the caller's
        /// set, so no empty element group is produced.
        /// </summary>
        private IEnumerable<ReportElementType> GetElementTypesFromCriteria(DataSession session, ReportCriteria criteria)
        {
            foreach (var elementIdentity in criteria?.GetElementIdentities(session.DataInstance) ?? Enumerable.Empty<ReportElementIdentity>())
            {
                var elementType = reportElementResult.GetElementType(elementIdentity.ElementType.Id);
                if (elementType != null)
                {
                    var resolvedElementType = reportElementResult.GetResolvedElementType(elementIdentity.ElementType);
                    if (resolvedElementType?.SupportedLabels?.Any() == true)
                    {
                        yield return resolvedElementType;
                    }
                }
                else
                {
                    var resolvedElementType = reportElementResult.GetResolvedElementType(elementIdentity.ElementType);
                    if (resolvedElementType != null && resolvedElementType.KnownElementType == KnownElementType.Account)
                    {
                        if (resolvedElementType.SupportedLabels?.Any() == true)
                            yield return resolvedElementType;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the element type id is not found in the element result. The suffix
        /// attaches to the label part only, e.g. label "Name" with suffix 1 on type "Project" is
        /// formatted from "Project" and "Name1".
        /// </summary>
        private string GetElementLabelFullName(ReportElementLabelDefinition elementLabel, int? suffix = null)
        {
            var elementType = reportElementResult.GetElementType(elementLabel.ElementTypeId);
            if (elementType == null)
            {
                return null;
            }

            var labelDisplayName = elementType.GetLabelDisplayName(elementLabel.Id);
            var elementTypeName = elementType.Name;

            return GetFormattedLabelText(elementTypeName, suffix == null ? labelDisplayName : labelDisplayName + suffix);
        }

        /// <summary>
        /// Uses the current culture so the format resource is applied the same way as the display
        /// texts it wraps.
        /// </summary>
        private static string GetFormattedLabelText(string text)
        {
            return string.Format(CultureInfo.CurrentCulture, Strings.LabelTagFormat, text);
        }

        private static string GetFormattedLabelText(string elementTypeName, string labelName)
        {
            return string.Format(CultureInfo.CurrentCulture, Strings.ReportElementLabelTextFormat, elementTypeName, labelName);
        }
    }
}
