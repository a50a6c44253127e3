using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.Planning.Client.CustomReportValues;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Helps to convert calendar data to data that can be consumed by the Norlelix Adaptive Planning service.
    /// </summary>
    internal class CalendarConverter
    {
        private readonly CalendarResult calendarResult;
        private readonly SourceCalendar calendar;
        private readonly List<PlanningCalendarDurationType> durationTypesByRank;
        private readonly PlanningCalendarDurationType defaultDurationType;

        private readonly Dictionary<int, HashSet<ReportElementCriteria>> calendarElementMapping = new Dictionary<int, HashSet<ReportElementCriteria>>();
        private readonly IPlanningElementTypeFactory elementTypeFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarConverter" /> class.
        /// </summary>
        internal CalendarConverter(CalendarResult calendarResult)
            : this(
                  calendarResult,
                  PlanningAdapter.PlanningElementFactory.TypeFactory)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarConverter" /> class used for unit testing.
        /// </summary>
        /// <param name="calendarResult">The calendar result being converted.</param>
        /// <param name="elementTypeFactory">
        /// The element type factory containing the reportable element types used for calendar
        /// element / context conversion to and from the Norlelix Adaptive Planning element IDs.
        /// </param>
        public CalendarConverter(CalendarResult calendarResult, IPlanningElementTypeFactory elementTypeFactory)
        {
            if (calendarResult == null)
            {
                throw new ArgumentNullException("calendarResult");
            }

            this.calendarResult = calendarResult;
            this.elementTypeFactory = elementTypeFactory ?? throw new ArgumentNullException(nameof(elementTypeFactory));

            // Only the first calendar in the result is used. An empty calendar list throws here.
            this.calendar = this.calendarResult.Calendars.First();
            // Highest rank first, which GetToDateElement relies on when taking the first type
            // below a given rank.
            this.durationTypesByRank = this.calendar.DurationTypes
                .Cast<PlanningCalendarDurationType>()
                .OrderByDescending(dt => dt.Rank)
                .ToList();
            // A default duration type is required, since beginning-balance conversion narrows to
            // it.
            this.defaultDurationType = this.durationTypesByRank.FirstOrDefault(d => d.IsDefault);
            if (this.defaultDurationType == null)
            {
                throw new PlanningDataSourceException("A default duration type was expected, but not found.");
            }
        }

        /// <summary>
        /// Converts the specified calendar elements
        /// to a <see cref="RequestElement" /> object that can be consumed by the
        /// Norlelix Adaptive Planning SDK.
        /// </summary>
        /// <param name="calendarElements">The collection of calendar elements being
        /// converted.</param>
        /// <param name="contextId">The context ID to use on the request or <c>null</c> if
        /// a context wasn't specified on the originating request.</param>
        /// <returns>
        /// The <see cref="RequestElement" /> that represents the specified calendar elements
        /// in the specified context.
        /// </returns>
        public RequestElement GetCalendarElement(IEnumerable<PlanningCalendarElementIdentity> calendarElements, PlanningContextElementIdentity contextId)
        {
            if (calendarElements == null)
            {
                throw new ArgumentNullException("calendarElements");
            }

            // The context must be of the factory's context element type, because its related
            // duration type and beginning-balance flag drive the conversion.
            if (contextId != null && !contextId.PlanningElementType.Equals(elementTypeFactory.ContextElementType))
            {
                throw new ArgumentException("Value's type must be ContextElementType.", "contextId");
            }

            RequestElement requestElement = CreateElement(calendarElements, contextId);

            // Requests with the same content key share one set of criteria, so identical requests
            // from different report criteria all map back to every criteria that produced them.
            int hashCode = GetElementHashCode(requestElement);
            if (!calendarElementMapping.TryGetValue(hashCode, out HashSet<ReportElementCriteria> criteriaList))
            {
                criteriaList = new HashSet<ReportElementCriteria>();
                calendarElementMapping.Add(hashCode, criteriaList);
            }

            // The criteria records the original calendar elements plus the context, not the
            // converted element, so results can be mapped back to what the report asked for.
            var identities = new ReportElementIdentityCollection(calendarElements);
            if (contextId != null)
            {
                identities.Add(contextId);
            }
            var criteria = new ReportElementCriteria(identities);
            criteriaList.Add(criteria);

            return requestElement;
        }

        /// <summary>
        /// Gets a collection of report element criteria given a collection of coordinate elements.
        /// </summary>
        /// <param name="coordinateElements">The coordinate elements from a coordinate entity.</param>
        /// <returns>The <see cref="ReportElementCriteria" /> associated with the specified coordinate elements.</returns>
        public IEnumerable<ReportElementCriteria> GetCriteria(IEnumerable<CoordinateElement> coordinateElements)
        {
            if (coordinateElements == null)
            {
                throw new ArgumentNullException("coordinateElements");
            }

            // Keys are sorted before combining, as when the request hash was stored, so the lookup
            // matches whatever order the coordinate elements come back in.
            int hashCodes = ElvaVio.Common.GeneralUtility.CombineHashCodes(coordinateElements.Select(ce => ce.ContentKey).OrderBy(key => key));
            calendarElementMapping.TryGetValue(hashCodes, out HashSet<ReportElementCriteria> criteria);

            // A coordinate that no request produced yields an empty sequence rather than null.
            return criteria ?? Enumerable.Empty<ReportElementCriteria>();
        }

        /// <summary>
        /// Creates a <see cref="Element" /> or <see cref="Rollup" /> as the coordinate
        /// for the specified element IDs.
        /// </summary>
        /// <param name="calendarElements">The calendar element IDs to include in the
        /// <see cref="Rollup" /> if needed.</param>
        /// <returns>A <see cref="Element" /> or <see cref="Rollup" /> object
        /// that represents the specified member IDs.</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="calendarElements" /> is <c>null</c> or empty.
        /// </exception>
        internal static RequestElement CreateElement(IEnumerable<PlanningCalendarElementIdentity> calendarElements)
        {
            if (calendarElements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "calendarElements");
            }

            // DISTINCT IS IMPORTANT HERE
            var calendarElementIds = new List<string>(calendarElements.Select(e => e.Id).Distinct());
            if (calendarElementIds.Count == 1)
            {
                return new Element(calendarElementIds[0]);
            }

            var rollup = new Rollup();
            foreach (string calendarElementId in calendarElementIds)
            {
                rollup.AddElement(calendarElementId);
            }
            return rollup;
        }

        /// <summary>
        /// Creates a <see cref="Element" /> or <see cref="Rollup" /> as the time coordinate
        /// for the specified calendar element ID.  In context evaluation mode, this
        /// method converts the specified date element to the context duration type.
        /// </summary>
        /// <param name="calendarElements">The calendar element IDs.</param>
        /// <param name="contextId">The context ID or <c>null</c> if one wasn't specified.</param>
        /// <returns>A <see cref="Element" /> or <see cref="Rollup" /> object
        /// that represents the specified calendar element in the specified context.</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="calendarElements" /> is <c>null</c> or empty.
        /// </exception>
        /// <exception cref="PlanningDataSourceException">
        /// There was an unexpected value returned from the calculation.
        /// </exception>
        internal RequestElement CreateElement(IEnumerable<PlanningCalendarElementIdentity> calendarElements, PlanningContextElementIdentity contextId)
        {
            if (calendarElements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "calendarElements");
            }

            if (contextId == null)
            {
                return CreateElement(calendarElements);
            }

            // With several calendar elements in a context, only the one with the latest end date
            // is used, since a to-date or beginning-balance value is anchored at the end of the
            // selection.
            PlanningCalendarElementIdentity calendarElementId = calendarElements.HasOnlyOneItem()
                ? calendarElements.First()
                : calendarElements.Select(id => calendar.GetElement(id))
                    .OrderByDescending(e => e.EndDate).First().Id as PlanningCalendarElementIdentity;

            // Check whether we're dealing with a Beginning Balance or ToDate context
            var contextDurationType = calendar.GetDurationType(contextId.RelatedDurationTypeId) as PlanningCalendarDurationType;
            if (contextDurationType == null)
            {
                throw new PlanningDataSourceException("Unexpected context type.");
            }

            ReportCalendarElement element = calendar.GetElement(calendarElementId);
            if (element == null)
            {
                throw new PlanningDataSourceException("The calendar doesn't contain an element for ID " + calendarElementId.Id.ToString(CultureInfo.InvariantCulture));
            }

            // Beginning balance resolves to a single element. Every other context becomes a
            // to-date time element.
            return contextId.IsBeginningBalance ?
              GetBeginningBalanceElement(contextDurationType, element) :
              GetToDateElement(calendarElementId, contextDurationType, element);
        }

        /// <summary>
        /// A to-date element in the context duration type's stratum, ending at the given calendar
        /// element.
        /// </summary>
        private ElvaVio.Planning.Client.TimeElement GetToDateElement(PlanningCalendarElementIdentity calendarElementId, PlanningCalendarDurationType contextDurationType, ReportCalendarElement element)
        {
            // An element of the context's rank or higher can't be summed to date within that
            // context, so it is replaced by the last lower-rank period it contains.
            if (element.DurationType.Rank >= contextDurationType.Rank)
            {
                // Convert the element's end date to a period in the target duration type
                var convertDT = this.durationTypesByRank.FirstOrDefault(dt => dt.Rank < contextDurationType.Rank);
                var calendarElements = calendar.GetElements(element, convertDT).ToList();
                if (calendarElements.Count == 0)
                {
                    throw new PlanningDataSourceException(
                        string.Format(CultureInfo.CurrentCulture, "No elements returned for conversion of element with end date {0} and duration type {1} to target duration type {2}.",
                        element.EndDate,
                        element.DurationType.Name,
                        convertDT?.Name));
                }

                // The last contained period ends where the original element ends, so the to-date
                // value still runs through the same end date.
                calendarElementId = calendarElements.Last().CalendarElementId as PlanningCalendarElementIdentity;
            }

            return new ElvaVio.Planning.Client.TimeElement
            {
                AsOf = calendarElementId.Id,
                ComplexType = ElvaVio.Planning.Client.ComplexType.ToDate,
                StratumId = contextDurationType.StratumId
            };
        }

        /// <summary>
        /// A single element for the period before the context period containing the given element,
        /// expressed in the default duration type when the context is coarser.
        /// </summary>
        private Element GetBeginningBalanceElement(CalendarDurationType contextDurationType, ReportCalendarElement element)
        {
            // Get the prior period in the context duration type
            element = calendar.GetElement(contextDurationType, element.EndDate, -1);

            // Convert the period from the context back to the default duration type
            if (contextDurationType.Rank > this.defaultDurationType.Rank)
            {
                ReportCalendarElement[] periods = calendar.GetElements(element, this.defaultDurationType).ToArray();
                if (periods.Length == 0)
                {
                    throw new PlanningDataSourceException(
                        string.Format(CultureInfo.CurrentCulture, "No elements returned for conversion of element with end date {0} and duration type {1} to target duration type {2}.",
                        element.EndDate,
                        element.DurationType.Name,
                        this.defaultDurationType.Name));
                }

                // The last default-type period in the prior context period carries the closing
                // value for that period, which is the beginning balance.
                element = periods.Last();
            }

            return new Element { Id = (element.Id as PlanningCalendarElementIdentity).Id };
        }

        /// <summary>
        /// Must produce the same value GetCriteria builds from coordinate elements: for a rollup,
        /// the ordered content keys combined. For a single element, its own content key hash.
        /// </summary>
        private static int GetElementHashCode(RequestElement element)
        {
            if (element is Rollup rollup)
            {
                return GeneralUtility.CombineHashCodes(rollup.Elements.Select(e => e.ContentKey).OrderBy(key => key));
            }

            if (element is Element planningElement)
            {
                return planningElement.ContentKey.GetHashCode();
            }

            // Any other request element type hashes to 0, so all such elements share one criteria
            // set.
            return 0;
        }
    }
}
