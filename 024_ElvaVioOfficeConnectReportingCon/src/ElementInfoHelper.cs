/*
 * Turns report element identities into display records, sorted first by the sort order of their
 * element type and then by their place in the element tree. Callers either pass report criteria,
 * whose identities are drawn for the session's data instance, or pass identities directly; the
 * async methods only wrap the synchronous result. Each distinct identity goes through
 * GetElementInfo. That method unwraps injected identities recursively and resolves relative time
 * identities through the session's calendar manager for the report date. For other identities it
 * looks up the node through the element result provider, falling back to the calendar manager for
 * absolute calendar identities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Describes the elements of report criteria for display: their names, types, time and injected
    /// state, in the order of their types and of their place in the element trees.
    /// </summary>
    public class ElementInfoHelper : IElementInfoHelper
    {
        /// <summary>
        /// The data session of the instance the elements belong to.
        /// </summary>
        private readonly DataSession session;

        /// <summary>
        /// Gives the element nodes and types.
        /// </summary>
        private readonly IReportElementResultProvider elementResultProvider;

        /// <summary>
        /// The date that relative time elements are resolved for.
        /// </summary>
        private readonly DateTime reportDate;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementInfoHelper"/> class.
        /// </summary>
        /// <param name="session">The data session.</param>
        /// <param name="elementResultProvider">The element result provider.</param>
        /// <param name="reportDate">The report date.</param>
        public ElementInfoHelper(DataSession session, IReportElementResultProvider elementResultProvider, DateTime reportDate)
        {
            this.session = Throw.IfNull(session, nameof(session));
            this.elementResultProvider = Throw.IfNull(elementResultProvider, nameof(elementResultProvider));
            this.reportDate = reportDate;
        }

        /// <inheritdoc />
        public IEnumerable<ElementInfo> GetReportElementsInfo(ReportCriteria criteria, bool includeUnknownElements, ReportElementIdentity groupElement, bool includeAllElements, bool shouldShowContraIndicator)
        {
            Throw.IfNull(criteria, nameof(criteria));

            // All elements include the disabled ones.
            var elementIdentities = includeAllElements
                ? criteria.GetElementIdentities(this.session.DataInstance, ReportElementFilterOptions.IncludeAll)
                : criteria.GetElementIdentities(this.session.DataInstance);

            // Both overloads meet here, so filtering, group marking and sorting are the same
            // whichever way the identities were gathered.
            return this.GetReportElementsInfo(elementIdentities, includeUnknownElements, groupElement, includeAllElements, shouldShowContraIndicator);
        }

        /// <inheritdoc />
        public IEnumerable<ElementInfo> GetReportElementsInfo(IEnumerable<ReportElementIdentity> elementIdentities, bool includeUnknownElements, ReportElementIdentity groupElement, bool includeAllElements, bool shouldShowContraIndicator)
        {
            Throw.IfNull(elementIdentities, nameof(elementIdentities));

            var elementInfos = new List<ElementInfo>();
            // Null identities are dropped and duplicates are removed by the identities' own
            // equality, so an identity listed twice gives one record; the first appearance sets
            // the input order that the stable sort keeps for ties.
            foreach (var identity in elementIdentities.Where(i => i != null).Distinct())
            {
                var elementInfo = this.GetElementInfo(identity, includeUnknownElements, includeAllElements);
                // A null record means the element is left out: it is unknown while unknown
                // elements are not wanted, or it is not for display while not all elements are
                // wanted.
                if (elementInfo == null)
                {
                    continue;
                }

                // Only the identity equal to groupElement is marked; a null groupElement marks
                // none.
                elementInfo.IsGroupMember = groupElement != null && groupElement.Equals(identity);
                elementInfos.Add(elementInfo);
            }

            // Elements come by the order of their types, and within a type by their place in the
            // element tree; unknown elements keep their order at the end of their type.
            return elementInfos.OrderBy(i => i.SortOrder).ThenBy(i => i.SecondarySortOrder).ToList();
        }

        /// <inheritdoc />
        public Task<IEnumerable<ElementInfo>> GetReportElementsInfoAsync(ReportCriteria criteria, bool includeUnknownElements, ReportElementIdentity groupElement, bool includeAllElements, bool shouldShowContraIndicator)
        {
            // The work runs synchronously on the calling thread before the task is returned, so
            // the task is already complete.
            return Task.FromResult(this.GetReportElementsInfo(criteria, includeUnknownElements, groupElement, includeAllElements, shouldShowContraIndicator));
        }

        /// <inheritdoc />
        public Task<IEnumerable<ElementInfo>> GetReportElementsInfoAsync(IEnumerable<ReportElementIdentity> elementIdentities, bool includeUnknownElements, ReportElementIdentity groupElement, bool includeAllElements, bool shouldShowContraIndicator)
        {
            return Task.FromResult(this.GetReportElementsInfo(elementIdentities, includeUnknownElements, groupElement, includeAllElements, shouldShowContraIndicator));
        }

        /// <summary>
        /// Describes one element; null when the element is left out.
        /// </summary>
        private ElementInfo GetElementInfo(ReportElementIdentity identity, bool includeUnknownElements, bool includeAllElements)
        {
            if (identity is InjectedElementIdentity injectedIdentity)
            {
                // The wrapped identity is described first and gives the name, type and sort keys;
                // if it is left out, the injected element is left out too.
                var wrappedInfo = this.GetElementInfo(injectedIdentity.WrappedElementIdentity, includeUnknownElements, includeAllElements);
                if (wrappedInfo == null)
                {
                    return null;
                }

                // The record then takes the injected identity as its Id, so the group check in the
                // caller and any later lookups use the outer identity.
                wrappedInfo.Id = identity;
                wrappedInfo.IsInjected = true;
                // Without an associated type the wrapped element's own description is kept.
                if (injectedIdentity.HasAssociatedType)
                {
                    wrappedInfo.Description = string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.InjectedElementSourceTemplate,
                        wrappedInfo.ElementName,
                        this.GetTypeName(injectedIdentity.AssociatedType));
                }

                return wrappedInfo;
            }

            // Relative time identities are handled before the node lookup, because they are
            // resolved to another element for the report date.
            if (identity is ReportingCalendarElementIdentity calendarIdentity)
            {
                return this.GetReportingCalendarElementInfo(calendarIdentity, includeUnknownElements);
            }

            var node = this.elementResultProvider.GetNode(identity);
            var element = node?.Value as ReportElement;
            // An absolute calendar identity that has no node in the element tree is looked up in
            // the instance's calendars instead.
            if (element == null && identity is CalendarElementIdentity absoluteIdentity)
            {
                element = this.GetCalendarElement(absoluteIdentity);
            }

            if (element == null)
            {
                // An unresolved element becomes a placeholder only when unknown elements are
                // wanted; it has no node, so it sorts last within its type.
                return includeUnknownElements ? this.CreateUnknownElementInfo(identity, null) : null;
            }

            // Elements marked not for display are shown only when all elements are asked for.
            if (element.NotForDisplay && !includeAllElements)
            {
                return null;
            }

            var elementInfo = this.CreateElementInfo(identity, element.Name, node);
            // True for every absolute calendar identity, whether its element came from the tree or
            // from the calendar manager.
            elementInfo.IsAbsoluteTime = identity is CalendarElementIdentity;
            elementInfo.Description = element.Description;
            // A calendar element without a tree node sorts by its start date as an OLE Automation
            // number, so a later start date sorts after an earlier one within the type.
            if (element is ReportCalendarElement calendarElement && node == null)
            {
                elementInfo.SecondarySortOrder = calendarElement.StartDate.ToOADate();
            }

            return elementInfo;
        }

        /// <summary>
        /// Describes a relative or date part time element by the element it resolves to for the
        /// report date.
        /// </summary>
        private ElementInfo GetReportingCalendarElementInfo(ReportingCalendarElementIdentity identity, bool includeUnknownElements)
        {
            // With no calendar manager both calls are skipped, the values stay null and the
            // identity is treated as unresolved.
            var calendarManager = this.session.CalendarManager;
            string displayText = null;
            ReportCalendarElement resolvedElement = null;
            try
            {
                // The display text is read first, so when only the lookup of the element throws,
                // the text is still used to name the placeholder.
                displayText = calendarManager?.GetDisplayText(identity);
                resolvedElement = calendarManager?.GetElement(identity, this.reportDate);
            }
            catch (ArgumentException)
            {
                // The calendar or duration type of the identity is not known to the instance.
            }

            if (resolvedElement == null)
            {
                if (!includeUnknownElements)
                {
                    return null;
                }

                // The placeholder keeps the relative identity and its own display text when there
                // is one, and gets a tool tip saying it could not be resolved.
                var unknownInfo = this.CreateUnknownElementInfo(identity, displayText);
                unknownInfo.IsRelativeTime = true;
                unknownInfo.Description = Strings.ReviewUnresolvedRelativeTimeElementToolTipText;
                return unknownInfo;
            }

            // The node is found by the resolved element's id, so the relative identity sorts where
            // its resolved element stands in the tree.
            var resolvedNode = this.elementResultProvider.GetNode(resolvedElement.Id);
            // The relative wording from the calendar manager is shown when there is one; otherwise
            // the resolved element's name.
            var elementInfo = this.CreateElementInfo(identity, displayText ?? resolvedElement.Name, resolvedNode);
            elementInfo.IsRelativeTime = true;
            // The tool tip pairs the shown name with the name of the element it resolves to for
            // the report date.
            elementInfo.Description = string.Format(
                CultureInfo.CurrentCulture,
                Strings.ReviewCalendarToolTipTextFormat,
                elementInfo.ElementName,
                resolvedElement.Name);
            if (resolvedNode == null)
            {
                elementInfo.SecondarySortOrder = resolvedElement.StartDate.ToOADate();
            }

            return elementInfo;
        }

        /// <summary>
        /// Gets an absolute calendar element from the calendars of the instance.
        /// </summary>
        private ReportCalendarElement GetCalendarElement(CalendarElementIdentity identity)
        {
            try
            {
                // A missing calendar manager gives null as well, so the caller then treats the
                // element as unknown.
                return this.session.CalendarManager?.GetElement(identity, this.reportDate);
            }
            catch (ArgumentException)
            {
                // The calendar of the identity is not known to the instance.
                return null;
            }
        }

        /// <summary>
        /// Used for every record; the display name joins element and type name, the type gives the
        /// primary sort key, and an element without a node gets double.MaxValue so it comes after
        /// all tree elements of its type.
        /// </summary>
        private ElementInfo CreateElementInfo(ReportElementIdentity identity, string elementName, ReportElementNode node)
        {
            var typeName = this.GetTypeName(identity.ElementType);
            return new ElementInfo(node, identity, elementName)
            {
                Name = string.Format(CultureInfo.CurrentCulture, Strings.ReviewDisplayFormat, elementName, typeName),
                TypeName = typeName,
                SortOrder = this.GetTypeSortOrder(identity.ElementType),
                SecondarySortOrder = node?.SortOrder ?? double.MaxValue
            };
        }

        private ElementInfo CreateUnknownElementInfo(ReportElementIdentity identity, string elementName)
        {
            // Without display text the name shows the identity's deterministic unique identifier,
            // so the same unknown identity reads the same each time.
            var elementInfo = this.CreateElementInfo(
                identity,
                elementName ?? string.Format(CultureInfo.CurrentCulture, Strings.ReviewUnresolvedElementNameFormat, identity.GetDeterministicUniqueIdentifier()),
                null);
            // Sets the last position within the type; because OrderBy is stable, several unknown
            // elements keep their input order.
            elementInfo.SecondarySortOrder = double.MaxValue;
            return elementInfo;
        }

        private string GetTypeName(ReportElementType elementType)
        {
            // The provider's resolved type is preferred; the given type's name is the fallback,
            // and null comes back when both are missing.
            return this.elementResultProvider.GetResolvedElementType(elementType)?.Name ?? elementType?.Name;
        }

        private int GetTypeSortOrder(ReportElementType elementType)
        {
            // A type that is neither resolved nor given sorts after all others, with int.MaxValue.
            return (this.elementResultProvider.GetResolvedElementType(elementType) ?? elementType)?.SortOrder ?? int.MaxValue;
        }
    }
}
