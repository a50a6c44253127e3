using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    using Reporting.Common;
    using Reporting.DocumentModel;
    using Reporting.Services.Common;
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.Common;
    using System.Xml.Linq;

    /// <summary>
    /// Provides calendar element and range information for classes in the reporting system.
    /// </summary>
    public class CalendarManager : ICalendarProvider, ICalendarInfoProvider, ICalendarInfoProviderAsync, ICalendarElementAccess, ICalendarElementAccessAsync
    {
        #region Fields
        private readonly Dictionary<CalendarIdentity, SourceCalendar> calendars =
            new Dictionary<CalendarIdentity, SourceCalendar>();

        private readonly Dictionary<string, CalendarDurationType> durationTypes =
            new Dictionary<string, CalendarDurationType>();

        private CalendarResult result;

        /// <summary>
        /// Dictionary of calendar elements that are used to register date part elements.
        /// </summary>
        private Dictionary<DatePartCalendarElementIdentity, DatePartCalendarElement> datePartElements;

        /// <summary>
        /// Set once the date part element cache has been fully built.
        /// </summary>
        private volatile bool datePartLookupCreated;

        /// <summary>
        /// Lookup table used to track report calendar element trees that store date part element nodes.
        /// </summary>
        private readonly SimpleLookup<CalendarIdentity, ReportElementNode> datePartElementNodeLookup =
            new SimpleLookup<CalendarIdentity, ReportElementNode>();
        #endregion

        #region Properties

        /// <summary>
        /// Gets the source calendars.
        /// </summary>
        /// <value>
        /// The source calendars.
        /// </value>
        public IEnumerable<SourceCalendar> Calendars
        {
            get
            {
                return calendars.Values;
            }
        }

        /// <summary>
        /// Gets the earliest calendar date.
        /// </summary>
        /// <value>
        /// The earliest calendar date.
        /// </value>
        public DateTime EarliestCalendarDate
        {
            get;
            private set;
        } = DateTime.MaxValue;

        /// <summary>
        /// Gets the latest calendar date.
        /// </summary>
        /// <value>
        /// The latest calendar date.
        /// </value>
        public DateTime LatestCalendarDate
        {
            get;
            private set;
        } = DateTime.MinValue;

        /// <summary>
        /// Gets or sets the range.
        /// </summary>
        /// <value>The range.</value>
        public CalendarDateRange CalendarRange
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicates whether the specified date is between the earliest and latest calendar elements.
        /// </summary>
        /// <param name="dateToCheck">The date to check.</param>
        /// <returns>
        /// True if the date is between the calendar element range; otherwise false.
        /// </returns>
        public bool IsValidDate(DateTime dateToCheck)
        {
            return (dateToCheck >= EarliestCalendarDate) && (dateToCheck <= LatestCalendarDate);
        }

        /// <summary>
        /// Gets a value indicating whether there are multiple time hierarchies between all calendars.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has multiple time hierarchies; otherwise, <c>false</c>.
        /// </value>
        public bool HasMultipleTimeHierarchies
        {
            get
            {
                return calendars.Values.Any(c => c.AlternateTimeHierarchiesExist);
            }
        }
        #endregion

        /// <summary>
        /// Gets the date of the report a date.
        /// </summary>
        /// <param name="dateToValidate"></param>
        /// <returns></returns>
        public DateTime GetValidReportDate(DateTime dateToValidate)
        {
            var calendarDate = dateToValidate.Date;
            if (!IsValidDate(calendarDate))
            {
                // Dates before the calendar range clamp to the earliest date and dates after it to
                // the latest. The time of day is dropped first.
                if (EarliestCalendarDate > calendarDate)
                {
                    return EarliestCalendarDate;
                }

                return LatestCalendarDate;
            }

            return calendarDate;
        }

        #region Public Methods

        /// <summary>
        /// Gets the duration type.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public CalendarDurationType GetDurationType(string id)
        {
            CalendarDurationType value;
            // Returns null for an unknown id instead of throwing; callers treat null as an unknown
            // duration type.
            durationTypes.TryGetValue(id, out value);
            return value;
        }

        /// <summary>
        /// Registers the calendars.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="updateExisting">if set to <c>true</c> then update existing; otherwise just populate the missing calendars.</param>
        public void RegisterCalendars(CalendarResult result, bool updateExisting)
        {
            this.result = Throw.IfNull(result, nameof(result));

            foreach (var c in this.result.Calendars)
            {
                // With updateExisting false, calendars already registered are kept and only new
                // ids are added. Either way the earliest and latest dates only widen, and a
                // duration type id already registered keeps its first definition.
                if (updateExisting || !calendars.ContainsKey(c.Id))
                {
                    calendars[c.Id] = c;
                    if (c.StartDate < EarliestCalendarDate)
                    {
                        EarliestCalendarDate = c.StartDate;
                    }

                    if (c.EndDate > LatestCalendarDate)
                    {
                        LatestCalendarDate = c.EndDate;
                    }

                    foreach (var d in c.DurationTypes)
                    {
                        durationTypes.TryAdd(d.Id, d);
                    }
                }
            }

            // If no calendar has been added yet, the range runs from DateTime.MaxValue to
            // DateTime.MinValue and IsValidDate is false for every date.
            CalendarRange = new CalendarDateRange(EarliestCalendarDate, LatestCalendarDate);
        }

        /// <summary>
        /// Registers the calendars.
        /// </summary>
        /// <param name="result">The result.</param>
        public void RegisterCalendars(CalendarResult result)
        {
            RegisterCalendars(result, false);
        }

        /// <summary>
        /// Gets the relative element identity.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="relativeDate">The relative date.</param>
        /// <returns>
        /// The relative calendar element identity.
        /// </returns>
        public CalendarElementIdentity GetRelativeElementIdentity(ReportCalendarElement element, DateTime relativeDate)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var calendar = GetCalendar(element.CalendarId);
            if (calendar == null)
            {
                throw new ArgumentException("Value refers to an unknown calendar.", nameof(element));
            }

            // Date part elements are calculated in a different manner.
            var datePartElement = element as DatePartCalendarElement;
            if (datePartElement != null)
            {
                return GetRelativeElementIdentity(datePartElement, relativeDate);
            }
            
            // Calculate the offset.
            var offset = calendar.GetOffset(element, relativeDate);
            var identity = new RelativeCalendarElementIdentity(element, offset);

            // Return the identity
            return identity;
        }

        /// <summary>
        /// Gets the relative element identity.
        /// </summary>
        /// <param name="element">The relative date part element.</param>
        /// <param name="date">The relative date to calculate the identity based on.</param>
        /// <returns>
        /// The relative date part element identity.
        /// </returns>
        public DatePartCalendarElementIdentity GetRelativeElementIdentity(
            DatePartCalendarElement element,
            DateTime date)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var elementIdentity = element.Id as DatePartCalendarElementIdentity;

            // Return the identity if it is relative already.
            if (element.IsRelative)
            {
                return elementIdentity;
            }

            // Verify calendar to use.
            var calendar = GetCalendar(element.CalendarId);
            if (calendar == null)
            {
                throw new ArgumentException("Value refers to an unknown calendar.", nameof(element));
            }

            // Check the date
            if (!calendar.Contains(date))
            {
                return null;
            }

            // Get duration type used for offsets for this date, if applicable
            var offsetDurationType = GetDurationType(elementIdentity.ParentDurationTypeId);

            var relativeOffset = 0;
            ReportCalendarElement datePartElement = null;
            if (offsetDurationType != null)
            {
                // Need to find a date part element that is within the same relative duration type as the original element.
                var offset = calendar.GetElementOrdinal(element.DurationType, offsetDurationType, date);
                datePartElement = calendar.GetElementByOrdinal(element.DurationType, offsetDurationType, element.Ordinal, date);
                if (datePartElement == null)
                {
                    return null;
                }

                // The stored offset is the distance between the element's own ordinal and the
                // ordinal of the reference date: element 3 with the reference date in period 5 is
                // stored as -2.
                relativeOffset = element.Ordinal - offset;
            }
            else
            {
                // Need to find a date part element that is within the same relative duration type as the original element.
                var offset = calendar.GetElementOrdinal(element.DurationType, date);
                relativeOffset = element.Ordinal - offset;
                datePartElement = calendar.GetElement(element.DurationType, date, relativeOffset);
                if (datePartElement == null)
                {
                    return null;
                }
            }

            // Create a new identity offset from the original
            return new DatePartCalendarElementIdentity(
                relativeOffset,
                true,
                datePartElement.Id.ElementType,
                calendar.Id,
                element.DurationType.Id,
                elementIdentity.ParentDurationTypeId);
        }

        /// <summary>
        /// Gets the display text for the specified identity.
        /// </summary>
        /// <param name="identity">The identity to retrieve display text for.</param>
        /// <returns>
        /// The display text for the element identity.
        /// </returns>
        public string GetDisplayText(ReportingCalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            {
                // Try to cast as a relative element.
                if (identity is RelativeCalendarElementIdentity relativeIdentity)
                {
                    return GetDisplayText(relativeIdentity);
                }
            }

            {
                // Try to cast as a date part element.
                if (identity is DatePartCalendarElementIdentity datePartIdentity)
                {
                    return GetDisplayText(datePartIdentity);
                }
            }

            // Not a known element type.
            return Common.Strings.UnknownElementName;
        }

        /// <summary>
        /// Gets the display text for the specified identity.
        /// </summary>
        /// <param name="identity">The relative identity to retrieve the text for.</param>
        /// <returns>
        /// The display text for the element identity.
        /// </returns>
        private string GetDisplayText(RelativeCalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // Resolve the calendar from the identity
            var calendar = GetCalendar(identity.CalendarId);
            if (calendar == null)
            {
                throw new ArgumentException("Value refers to an unknown calendar.", nameof(identity));
            }

            var durationType = GetDurationType(identity.DurationTypeId);
            if (durationType == null)
            {
                return Common.Strings.UnknownElementName;
            }

            if (identity.Offset == 0)
            {
                return durationType.CurrentDescription;
            }

            // The same singular, plural and sign rules apply here as for relative date part
            // identities.
            var formatString = identity.Offset == 1 || identity.Offset == -1
                ? durationType.NameFormat : durationType.NameFormatPlural;
            return string.Format(
                CultureInfo.CurrentCulture,
                formatString,
                identity.Offset > 0 ? "+" + identity.Offset.ToString(CultureInfo.CurrentCulture) : identity.Offset.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Gets the display text for the specified identity.
        /// </summary>
        /// <param name="identity">The date part identity to retrieve display text for.</param>
        /// <returns>
        /// The display text for the element identity.
        /// </returns>
        private string GetDisplayText(DatePartCalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // Resolve the duration type from the identity
            var durationType = GetDurationType(identity.DurationTypeId);
            if (durationType == null)
            {
                return Common.Strings.UnknownElementName;
            }

            // Create a date part calendar element directly from the identity if it is relative.
            if (identity.IsRelative)
            {
                // Offset 0 shows the duration type's current-period text; plus or minus 1 uses the
                // singular format and larger offsets the plural one. Positive offsets get an
                // explicit plus sign, so 2 is shown as "+2" and -2 as "-2".
                if (identity.Offset == 0)
                {
                    return durationType.CurrentDescription;
                }

                var formatString = (Math.Abs(identity.Offset) == 1) ? durationType.NameFormat : durationType.NameFormatPlural;
                return string.Format(
                    CultureInfo.CurrentCulture,
                    formatString,
                    identity.Offset > 0 ? "+" + identity.Offset.ToString(CultureInfo.CurrentCulture) : identity.Offset.ToString(CultureInfo.CurrentCulture));
            }

            // Return the ordinal replacing the duration type name format string, if no relative elements are involved
            if (identity.ParentDurationTypeId.IsNullOrEmpty() ||
                identity.ParentDurationTypeId.EqualsOrdinal("0"))
            {
                // Use the name instead of the format string when no relative element grouping exists.
                var calendar = GetCalendar(identity.CalendarId);
                var element = calendar.GetElementByOrdinal(durationType, identity.Ordinal);
                return element?.Name ?? Common.Strings.UnknownElementName;
            }

            return string.Format(
                CultureInfo.CurrentCulture,
                durationType.NamePositionFormat,
                identity.Ordinal);
        }

        /// <summary>
        /// Gets the element for an identity.
        /// </summary>
        /// <param name="identity">The identity used to retrieve the calendar element.</param>
        /// <returns>
        /// The calendar element.
        /// </returns>
        public ReportCalendarElement GetElement(CalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // These identities need a reference date to resolve, so they must go through the
            // overload that takes a date.
            if (identity is RelativeCalendarElementIdentity || identity is DatePartCalendarElementIdentity)
            {
                throw new ArgumentException("This overload can't be used with relative and date part identities.", nameof(identity));
            }

            var calendar = GetCalendar(identity.CalendarId);
            return calendar.GetElement(identity);
        }

        /// <summary>
        /// Gets the element for an identity.
        /// </summary>
        /// <param name="identity">The identity used to retrieve the calendar element.</param>
        /// <param name="referenceDate">The reference date needed to resolve the relative calendar element.</param>
        /// <returns>
        /// The calendar element.
        /// </returns>
        public ReportCalendarElement GetElement(CalendarElementIdentity identity, DateTime referenceDate)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // Try to cast as a relative element identity.
            if (identity is RelativeCalendarElementIdentity relativeIdentity)
            {
                return GetElement(relativeIdentity, referenceDate);
            }

            // Try to cast as a date part identity.
            if (identity is DatePartCalendarElementIdentity datePartIdentity)
            {
                return GetElement(datePartIdentity, referenceDate);
            }

            return GetElement(identity);
        }

        /// <summary>
        /// Gets the element for an identity.
        /// </summary>
        /// <param name="relativeIdentity">The relative identity used to retrieve the calendar element.</param>
        /// <param name="date">The relative date to adjust from.</param>
        /// <returns>
        /// The calendar element.
        /// </returns>
        public ReportCalendarElement GetElement(RelativeCalendarElementIdentity relativeIdentity, DateTime date)
        {
            if (relativeIdentity == null)
            {
                throw new ArgumentNullException(nameof(relativeIdentity));
            }

            var durationType = GetDurationType(relativeIdentity.DurationTypeId);
            if (durationType == null)
            {
                return null;
            }

            var calendar = GetCalendar(relativeIdentity.CalendarId);
            // The offset counts periods of the duration type from the one that contains the date.
            return calendar.GetElement(durationType, date, relativeIdentity.Offset);
        }

        /// <summary>
        /// Gets the element for an identity.
        /// </summary>
        /// <param name="identity">The date part identity used to retrieve the calendar element.</param>
        /// <param name="date">The relative date to adjust from.</param>
        /// <returns>
        /// The calendar element.
        /// </returns>
        public ReportCalendarElement GetElement(DatePartCalendarElementIdentity identity, DateTime date)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // Make sure we've loaded the date part elements into the cache
            EnsureDatePartLookupIsCreated(identity.CalendarId);

            var elementIdentity = identity;

            // Create a date part calendar element directly from the identity if it is relative.
            if (identity.IsRelative)
            {
                var durationType = GetDurationType(identity.DurationTypeId);
                var parentDurationType = GetDurationType(identity.ParentDurationTypeId);

                var calendar = GetCalendar(identity.CalendarId);
                if (durationType == null)
                {
                    return null;
                }

                // With a parent duration type the position is counted within that parent (for
                // example the month within its year); without one it is counted from the start of
                // the calendar.
                var offset = 
                    (parentDurationType != null) ? 
                    calendar.GetElementOrdinal(durationType, parentDurationType, date) :
                    calendar.GetElementOrdinal(durationType, date);

                // A relative identity is turned back into an absolute position: with the reference
                // date in period 5 and an offset of -2, the lookup uses ordinal 3. Anything at or
                // below zero lies before the first period and yields null.
                var relativeOrdinal = offset + identity.Offset;
                if (relativeOrdinal <= 0)
                {
                    return null;
                }

                elementIdentity = new DatePartCalendarElementIdentity(
                    relativeOrdinal,
                    false,
                    identity.ElementType,
                    identity.CalendarId,
                    identity.DurationTypeId,
                    identity.ParentDurationTypeId);
                
            }
            DatePartCalendarElement value;
            // The cache holds only the elements added by CreateDatePartElementNode, so an identity
            // whose ordinal or parent duration type was never built into the tree returns null
            // rather than throwing.
            datePartElements.TryGetValue(elementIdentity, out value);
            return value;
        }

        /// <summary>
        /// Gets the element for the specified calendar and duration type.
        /// </summary>
        /// <param name="calendarId">The calendar identifier.</param>
        /// <param name="durationType">Type of the duration.</param>
        /// <param name="referenceDate">The reference date to determine the element position.</param>
        /// <returns>
        /// The calendar element.
        /// </returns>
        public ReportCalendarElement GetElement(
            CalendarIdentity calendarId, 
            CalendarDurationType durationType, 
            DateTime referenceDate)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException(nameof(calendarId));
            }

            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }

            return GetCalendar(calendarId)?.GetElement(durationType, referenceDate);
        }

        /// <summary>
        /// Gets the element for the specified calendar and duration type.
        /// </summary>
        /// <param name="calendarId">The calendar identifier.</param>
        /// <param name="durationType">Type of the duration.</param>
        /// <param name="referenceDate">The reference date to determine the element position.</param>
        /// <param name="offset">The offset from the element at the given position.</param>
        /// <returns>
        /// The calendar element.
        /// </returns>
        public ReportCalendarElement GetElement(
            CalendarIdentity calendarId,
            CalendarDurationType durationType,
            DateTime referenceDate,
            int offset)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException(nameof(calendarId));
            }

            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }

            return GetCalendar(calendarId)?.GetElement(durationType, referenceDate, offset);
        }

        /// <summary>
        /// Gets the element by end date.
        /// </summary>
        /// <param name="calendarId">The calendar identifier.</param>
        /// <param name="durationType">Type of the duration.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns></returns>
        public ReportCalendarElement GetElementByEndDate(
            CalendarIdentity calendarId,
            CalendarDurationType durationType,
            DateTime endDate)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException(nameof(calendarId));
            }

            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }

            return GetCalendar(calendarId)?.GetElementByEndDate(durationType, endDate);
        }

        /// <summary>
        /// Creates the date part element hierarchy for a single calendar.
        /// </summary>
        /// <param name="calendarId">The calendar id.</param>
        /// <param name="nodeName">Name of the root date part element node.</param>
        /// <returns>The date part element node.</returns>
        public ReportElementNode CreateDatePartElementNode(CalendarIdentity calendarId, string nodeName)
        {
            return CreateDatePartElementNode(calendarId, nodeName, null);
        }

        /// <summary>
        /// Creates the date part element hierarchy for a single calendar.
        /// </summary>
        /// <param name="calendarId">The calendar id.</param>
        /// <param name="nodeName">Name of the root date part element node.</param>
        /// <param name="timeHierarchyIdentity">The time hierarchy identity to use to filter elements returned.</param>
        /// <returns>
        /// The date part element node.
        /// </returns>
        public ReportElementNode CreateDatePartElementNode(
            CalendarIdentity calendarId,
            string nodeName,
            TimeHierarchyIdentity timeHierarchyIdentity)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException(nameof(calendarId));
            }

            if (string.IsNullOrEmpty(nodeName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(nodeName));
            }

            // Check to see if these date part nodes have already been created.
            var existingStructure = datePartElementNodeLookup[calendarId];
            if ((existingStructure != null) && string.Equals(nodeName, existingStructure.Value.Name, StringComparison.Ordinal))
            {
                return existingStructure;
            }

            var calendar = GetCalendar(calendarId);
            var rootNode = new ReportElementNode(new ReportElementGroup(new DatePartGroupIdentity(), nodeName));

            if (datePartElements == null)
            {
                datePartElements = new Dictionary<DatePartCalendarElementIdentity, DatePartCalendarElement>();
            }

            // Create optional predicate for filtering the time hierarchies
            Predicate<TimeHierarchyIdentity> matchTimeHierarchy =
                (TimeHierarchyIdentity id) =>
                    (timeHierarchyIdentity == null) || (id == timeHierarchyIdentity);

            var yearDuration = calendar.DurationTypes
                .Where(d => matchTimeHierarchy(d.TimeHierarchyIdentity))
                .FirstOrDefault(d => d.IsYear);

            // Check for last year element
            ReportCalendarElement yearElement = null;
            if (yearDuration != null)
            {
                // Use today as the Year if there aren't any calendar elements today.
                yearElement = (!calendar.Contains(DateTime.Today)) ? 
                    calendar.Elements(yearDuration)?.LastOrDefault() :
                    calendar.GetElement(yearDuration, DateTime.Today);
            }

            // Don't process further if the year can't be resolved.
            if (yearElement == null)
            {
                return null;
            }

            // Process the durations in reverse rank order.
            foreach (var durationType in calendar.DurationTypes
                .Where(d => matchTimeHierarchy(d.TimeHierarchyIdentity))
                .OrderByDescending(d => d.Rank))
            {
                var culture = CultureInfo.CurrentCulture;

                var grouping = rootNode.AppendChild(
                    new ReportElementTypeGroup(
                        ReportingCalendarElementTypeIdentity.CreateDatePartTypeIdentity(durationType),
                        durationType.NamePlural,
                        KnownElementType.Calendar));

                // Add all of the child-level elements.
                if (durationType.Rank >= yearDuration.Rank)
                {
                    var orderedElements = calendar.Elements(durationType);
                    foreach (var element in orderedElements)
                    {
                        // Need to calculate position of element relative to calendar.
                        var ordinal = calendar.GetElementOrdinal(durationType, element.EndDate);
                        AddNode(grouping, ordinal, element, null, element.Name);
                    }

                    continue;
                }

                // This is a higher-level duration type. Elements need to be grouped as children of year elements.
                if (durationType.IsMonth)
                {
                    foreach (var child in calendar.GetElements(yearElement, durationType))
                    {
                        // Need to calculate position of element relative to calendar.
                        var ordinal = calendar.GetElementOrdinal(durationType, yearDuration, child.EndDate);
                        var name = culture.DateTimeFormat.MonthNames[culture.Calendar.GetMonth(child.EndDate) - 1];
                        AddNode(grouping, ordinal, child, yearElement.DurationType, name);
                    }

                    continue;
                }

                // This is a multiple-year level duration type. Elements need to be grouped as children of year elements.
                var p = 1;
                foreach (var child in calendar.GetElements(yearElement, durationType))
                {
                    // Need to calculate position of element relative to calendar.
                    var ordinal = calendar.GetElementOrdinal(durationType, yearDuration, child.EndDate);
                    AddNode(grouping, ordinal, child, yearElement.DurationType, string.Format(CultureInfo.CurrentCulture, durationType.NamePositionFormat, p++));
                }
            }

            // Save node reference for further access
            datePartElementNodeLookup[calendarId] = rootNode;

            return rootNode;
        }

        /// <summary>
        /// Creates the relative time element node.
        /// </summary>
        /// <param name="calendarNode">The calendar node to create relative elements from.</param>
        /// <param name="calendarId">The calendar id.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="date">The date.</param>
        /// <param name="timeHierarchyIdentity">The time hierarchy to use to filter data.</param>
        /// <returns>
        /// The report element node.
        /// </returns>
        public ReportElementNode CreateRelativeTimeElementNode(
            ReportElementNode calendarNode,
            CalendarIdentity calendarId,
            string nodeName,
            DateTime date,
            TimeHierarchyIdentity timeHierarchyIdentity)
        {
            if (calendarNode == null)
            {
                throw new ArgumentNullException(nameof(calendarNode));
            }

            if (calendarId == null)
            {
                throw new ArgumentNullException(nameof(calendarId));
            }

            if (string.IsNullOrEmpty(nodeName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(nodeName));
            }

            var calendar = GetCalendar(calendarId);
            var rootNode = new ReportElementNode(new ReportElementGroup(new DatePartGroupIdentity(), nodeName));
            var dictOrdinals = new Dictionary<string, int>(durationTypes.Count);
            var dictMapping = new Dictionary<ReportElementNode, ReportElementNode>();

            // Use end of the calendar as the date if not currently on the calendar.
            if (!calendar.Contains(date))
            {
                date = calendar.EndDate;
            }

            // Find all calendar elements.
            foreach (var durationItem in calendarNode)
            {
                // Ignore non- calendar element nodes
                if (!(durationItem.Value is ReportCalendarElement element))
                {
                    continue;
                }

                // Make sure the element is within the range of the time hierarchy, if a time hierarchy identity was supplied
                if (timeHierarchyIdentity != null &&
                    element.TimeHierarchyIdentity != null &&
                    element.TimeHierarchyIdentity != timeHierarchyIdentity)
                {
                    continue;
                }

                var durationType = element.DurationType;
                if (!dictOrdinals.ContainsKey(durationType.Id))
                {
                    // The distance is measured once per duration type, from the period holding the
                    // date to the first element of that type seen in the tree.
                    var ordinal1 = calendar.GetElementOrdinal(durationType, date);
                    var ordinal2 = calendar.GetElementOrdinal(durationType, element.EndDate);
                    dictOrdinals.Add(durationType.Id, ordinal2 - ordinal1);
                }

                // Elements of one duration type are assumed to arrive in calendar order: the first
                // gets its true distance from the reference date and each later one the next
                // value. With the date in quarter 6 and the first quarter node at 4, the quarters
                // get -2, -1, 0, 1 and so on.
                var relativeOrdinal = dictOrdinals[durationType.Id]++;
                var identity = new RelativeCalendarElementIdentity(element, relativeOrdinal);
                var relativeElement = new RelativeCalendarElement(identity, element.Name, element);
                var relativeElementNode = new ReportElementNode(relativeElement);

                // Only nodes with children are mapped, so their relative copies can become parents
                // of the copies of their children. Because a parent must be mapped before its
                // children are reached, the tree is expected to yield parents first.
                if (durationItem.HasChildren && !dictMapping.ContainsKey(durationItem))
                {
                    dictMapping.Add(durationItem, relativeElementNode);
                }

                // Nodes without a parent are not appended anywhere; a child whose parent was
                // skipped or not yet mapped falls back to the root.
                if (durationItem.Parent != null)
                {
                    // If the original time period node already exists in the tree use that, otherwise default to the root node.
                    if (dictMapping.TryGetValue(durationItem.Parent, out var parentNode))
                    {
                        parentNode.AppendChild(relativeElementNode);
                    }
                    else
                    {
                        rootNode.AppendChild(relativeElementNode);
                    }
                }
            }

            return rootNode;
        }

        /// <summary>
        /// Adds the node.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="element">The element.</param>
        /// <param name="relativeDurationType">Type of the relative duration.</param>
        /// <param name="name">The name.</param>
        private void AddNode(
            ReportElementNode parentNode,
            int ordinal,
            ReportCalendarElement element,
            CalendarDurationType relativeDurationType,
            string name)
        {
            // The ordinal is absolute, not relative. A null relative duration type marks ordinals
            // counted across the whole calendar.
            var datePartIdentity = new DatePartCalendarElementIdentity(ordinal, false, element, relativeDurationType);
            var datePartElement = new DatePartCalendarElement(datePartIdentity, name, element);
            parentNode.AppendChild(new ReportElementNode(datePartElement));

            // Cache single-path items for quick access calendar elements.
            datePartElements.TryAdd(datePartIdentity, datePartElement);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the calendar element used by the element.
        /// </summary>
        /// <param name="calendarId">The calendar id.</param>
        /// <returns>The calendar.</returns>
        public SourceCalendar GetCalendar(CalendarIdentity calendarId)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException(nameof(calendarId));
            }

            if (!calendars.TryGetValue(calendarId, out var calendar))
            {
                throw new ArgumentException("Value refers to an unknown calendar.", nameof(calendarId));
            }

            return calendar;
        }

        /// <summary>
        /// Ensures that the date part lookup is created.
        /// </summary>
        /// <param name="calendarId">The calendar id.</param>
        private void EnsureDatePartLookupIsCreated(CalendarIdentity calendarId)
        {
            if (!datePartLookupCreated)
            {
                lock (datePartElementNodeLookup)
                {
                    // Checked again inside the lock so that two callers racing past the outer
                    // check build the date part cache only once.
                    if (datePartElements == null)
                    {
                        // The root name is only a placeholder; this call is made for its side
                        // effect of filling datePartElements through AddNode. A later
                        // CreateDatePartElementNode with a different name builds a new tree but
                        // keeps entries already cached here, because AddNode only adds missing
                        // keys.
                        CreateDatePartElementNode(calendarId, Guid.Empty.ToString());
                    }

                    datePartLookupCreated = true;
                }
            }
        }
        #endregion

        #region ICalendarProvider Members

        /// <summary>
        /// Gets the calendar range.
        /// </summary>
        /// <returns>The calendar element range.</returns>
        public Task<CalendarDateRange> GetCalendarRangeAsync()
        {
            return Task.FromResult(CalendarRange);
        }

        /// <summary>
        /// Gets the duration types.
        /// </summary>
        /// <param name="ids">The identifiers.</param>
        /// <returns>The duration types.</returns>
        public Task<IEnumerable<CalendarDurationType>> GetDurationTypesAsync(IEnumerable<string> ids)
        {
            return Task.FromResult(Throw.IfNull(ids, nameof(ids)).Select(id => GetDurationType(id)).Where(e => e != null));
        }

        /// <summary>
        /// Gets the elements.
        /// </summary>
        /// <param name="identities">The identities.</param>
        /// <returns>The calendar identities.</returns>
        public Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(IEnumerable<CalendarElementIdentity> identities)
        {
            // The returned sequences are lazy, so the lookups run when the caller enumerates them,
            // against the calendars registered at that time.
            return Task.FromResult(Throw.IfNull(identities, nameof(identities)).Distinct().Select(id => GetElement(id)).Where(e => e != null));
        }

        /// <summary>
        /// Gets the elements.
        /// </summary>
        /// <param name="identities">The identities.</param>
        /// <param name="referenceDate">The reference date used to resolve relative calendar elements.</param>
        /// <returns>The calendar identities.</returns>
        public Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(
            IEnumerable<CalendarElementIdentity> identities,
            DateTime referenceDate)
        {
            return Task.FromResult(Throw.IfNull(identities, nameof(identities)).Distinct().Select(id => GetElement(id, referenceDate)).Where(e => e != null));
        }

        /// <summary>
        /// Gets the relative element identities.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="relativeDate">The relative date.</param>
        /// <returns>
        /// The resulting identities.
        /// </returns>
        public Task<IKeyedResult<Identity, CalendarElementIdentity>> GetRelativeElementIdentitiesAsync(IEnumerable<ReportCalendarElement> elements,
            DateTime relativeDate)
        {
            Throw.IfNull(elements, nameof(elements));
            var result = new KeyedResult<Identity, CalendarElementIdentity>();

            // Elements are deduplicated by Id because the result is keyed by element Id and a
            // second entry with the same key would collide.
            foreach (var element in elements.Distinct(e => e.Id))
            {
                var reportCalendarElementIdentity = GetRelativeElementIdentity(element, relativeDate);
                if (reportCalendarElementIdentity != null)
                {
                    // The identity is computed a second time here; the first result is used only
                    // to skip elements that yield null.
                    result.AddItem(element.Id, GetRelativeElementIdentity(element, relativeDate));
                }
            }

            return Task.FromResult<IKeyedResult<Identity, CalendarElementIdentity>>(result);
        }

        /// <summary>
        /// Gets the display text for an identity.
        /// </summary>
        /// <param name="identities">The identities.</param>
        /// <returns>
        /// The display text.
        /// </returns>
        public Task<IKeyedResult<Identity, string>> GetDisplayTextAsync(IEnumerable<ReportingCalendarElementIdentity> identities)
        {
            Throw.IfNull(identities, nameof(identities));
            var result = new KeyedResult<Identity, string>();

            foreach (var identity in identities.Distinct())
            {
                result.AddItem(identity, GetDisplayText(identity));
            }

            return Task.FromResult<IKeyedResult<Identity, string>>(result);
        }

        /// <summary>
        /// Gets the year duration for a specified calendar.
        /// </summary>
        /// <param name="calendarId">The calendar id.</param>
        /// <returns>
        /// The duration type that represents years.
        /// </returns>
        public Task<CalendarDurationType> GetYearDurationAsync(CalendarIdentity calendarId)
        {
            var calendar = GetCalendar(Throw.IfNull(calendarId, nameof(calendarId)));
            return Task.FromResult(calendar.YearDuration);
        }

        /// <summary>
        /// Gets an element given an identity, duration type, reference date, and offset.
        /// </summary>
        /// <param name="calendarId">The calendar id to use.</param>
        /// <param name="durationType">The duration to use.</param>
        /// <param name="relativeToDurationType">The duration type that the offset is relative to, or <code>null</code> to ignore the relative offset grouping.</param>
        /// <param name="referenceDate">The reference date to calculate from.</param>
        /// <param name="offset">The offset in the duration type.</param>
        /// <returns>The calendar element.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        public Task<ReportCalendarElement> GetElementAsync(
            CalendarIdentity calendarId,
            CalendarDurationType durationType,
            CalendarDurationType relativeToDurationType,
            DateTime referenceDate,
            int offset)
        {
            var calendar = GetCalendar(Throw.IfNull(calendarId, nameof(calendarId)));
            return Task.FromResult(calendar.GetElement(durationType, relativeToDurationType, referenceDate, offset));
        }

        /// <summary>
        /// Gets an element given an identity, reference date, and offset.
        /// </summary>
        /// <param name="calendarId">The calendar id to use.</param>
        /// <param name="durationType">The duration to use.</param>
        /// <param name="referenceDate">The reference date to calculate from.</param>
        /// <param name="offset">The offset in the duration type.</param>
        /// <returns>The calendar element.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        public Task<ReportCalendarElement> GetElementAsync(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime referenceDate, int offset)
        {
            var calendar = GetCalendar(Throw.IfNull(calendarId, nameof(calendarId)));
            return Task.FromResult(calendar.GetElement(durationType, referenceDate, offset));
        }

        /// <summary>
        /// Gets a calendar element based on the provided date part and relative date.
        /// </summary>
        /// <param name="datePartIdentity">The date part identity. This can be a relative ordinal for subtraction, or an actual ordinal for addition.</param>
        /// <param name="relativeDate">The relative date to increment or decrement based on.</param>
        /// <returns>The calendar element.</returns>
        public Task<ReportCalendarElement> GetElementAsync(DatePartCalendarElementIdentity datePartIdentity, DateTime relativeDate)
        {
            return Task.FromResult(GetElement(datePartIdentity, relativeDate));
        }

        /// <summary>
        /// Gets a calendar element based on the provided relative element identity and relative date.
        /// </summary>
        /// <param name="relativeIdentity">The relative element identity.</param>
        /// <param name="relativeDate">The relative date to increment or decrement based on.</param>
        /// <returns>The calendar element.</returns>
        public Task<ReportCalendarElement> GetElementAsync(RelativeCalendarElementIdentity relativeIdentity, DateTime relativeDate)
        {
            return Task.FromResult(GetElement(relativeIdentity, relativeDate));
        }

        /// <summary>
        /// Gets the calendar elements given a source calendar element and a different duration type.
        /// </summary>
        /// <param name="element">The original calendar element.</param>
        /// <param name="newDurationType">The duration to use.</param>
        /// <returns>The collection of calendar elements.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        public Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(ReportCalendarElement element, CalendarDurationType newDurationType)
        {
            var calendar = GetCalendar(Throw.IfNull(element, nameof(element)).CalendarId);
            return Task.FromResult(calendar.GetElements(element, newDurationType));
        }

        /// <summary>
        /// Gets an element given an identity, date, and ordinal position.
        /// </summary>
        /// <param name="calendarId">The calendar id to use.</param>
        /// <param name="durationType">The duration to use.</param>
        /// <param name="ordinal">The ordinal position of the element.</param>
        /// <returns>The calendar element.</returns>
        public Task<ReportCalendarElement> GetElementByOrdinalAsync(
            CalendarIdentity calendarId,
            CalendarDurationType durationType,
            int ordinal)
        {
            var calendar = GetCalendar(Throw.IfNull(calendarId, nameof(calendarId)));
            return Task.FromResult(calendar.GetElementByOrdinal(durationType, ordinal));
        }

        /// <summary>
        /// Gets an element given an identity, date, and ordinal position.
        /// </summary>
        /// <param name="calendarId">The calendar id to use.</param>
        /// <param name="durationType">The duration to use.</param>
        /// <param name="relativeToDurationType">The duration type that the offset is relative to, or <code>null</code> to ignore the relative offset grouping.</param>
        /// <param name="ordinal">The ordinal position of the element.</param>
        /// <param name="referenceDate">The reference date to calculate ordinal from.</param>
        /// <returns>
        /// The calendar element.
        /// </returns>
        public Task<ReportCalendarElement> GetElementByOrdinalAsync(
            CalendarIdentity calendarId,
            CalendarDurationType durationType,
            CalendarDurationType relativeToDurationType,
            int ordinal,
            DateTime referenceDate)
        {
            var calendar = GetCalendar(Throw.IfNull(calendarId, nameof(calendarId)));
            return Task.FromResult(calendar.GetElementByOrdinal(durationType, relativeToDurationType, ordinal, referenceDate));
        }

        /// <summary>
        /// Gets the ordinal of the calendar element.
        /// </summary>
        /// <param name="calendarId">The calendar identifier.</param>
        /// <param name="durationType">Type of the duration.</param>
        /// <param name="relativeToDurationType">The duration type that the ordinal is relative to.</param>
        /// <param name="referenceDate">The reference date.</param>
        /// <returns>
        /// The calendar element ordinal.
        /// </returns>
        public Task<int> GetElementOrdinalAsync(CalendarIdentity calendarId, CalendarDurationType durationType, CalendarDurationType relativeToDurationType, DateTime referenceDate)
        {
            var calendar = GetCalendar(Throw.IfNull(calendarId, nameof(calendarId)));
            return Task.FromResult(calendar.GetElementOrdinal(durationType, relativeToDurationType, referenceDate));
        }

        /// <summary>
        /// Gets the date of the report a date.
        /// </summary>
        /// <param name="dateToValidate"></param>
        /// <returns></returns>
        public Task<DateTime> GetValidReportDateAsync(DateTime dateToValidate)
        {
            return Task.FromResult(GetValidReportDate(dateToValidate));
        }

        /// <summary>
        /// Indicates whether the specified date is between the earliest and latest calendar elements.
        /// </summary>
        /// <param name="dateToCheck"></param>
        /// <returns></returns>
        public Task<bool> IsValidDateAsync(DateTime dateToCheck)
        {
            return Task.FromResult(IsValidDate(dateToCheck));
        }

        /// <summary>
        /// Gets the calendar result.
        /// </summary>
        /// <returns></returns>
        public Task<CalendarResult> GetCalendarResultAsync()
        {
            // Only the latest result passed to RegisterCalendars is kept, even when earlier
            // registrations added other calendars.
            if (result == null)
            {
                throw new InvalidOperationException("Calendars have not been registered yet. Call RegisterCalendars first.");
            }

            return Task.FromResult((CalendarResult)result);
        }
        #endregion

        #region DatePartGroupIdentity
        /// <summary>
        /// Represents an collection of elements that are mutually exclusive, 
        /// but exist at a single level of granularity (ie. elements at same duration type).
        /// </summary>
        private class DatePartGroupIdentity : EntityIdentity
        {
            private const string Id = "DatePartGroup";

            /// <summary>
            /// All group identities are equal to each other, so the hash is built from a fixed
            /// constant to stay consistent with Equals.
            /// </summary>
            public override bool Equals(Identity other)
            {
                return other is DatePartGroupIdentity;
            }

            protected override int GetHashCodeInternal()
            {
                return Id.GetHashCode(StringComparison.Ordinal);
            }

            public override XElement ToXml()
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
