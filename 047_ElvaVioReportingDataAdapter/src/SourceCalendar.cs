/*
 * Groups calendar elements by duration type and answers date questions about them: which element
 * holds a date, which element lies some steps away, which finer elements a coarser one contains,
 * and a finer element's 1-based position. The constructor builds all state once: a list per
 * duration type sorted by end date, a lookup by element identity, a lookup of duration types by
 * string id, and the overall start and end dates. Queries that take a date first check that it
 * falls in that overall range. They then find elements by binary search over a sorted list, or by
 * filtering a finer list down to what a coarser element contains. Rank orders duration types: a
 * larger Rank means a longer duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class SourceCalendar
    {
        /// <summary>
        /// One list per duration type, kept in end-date order. The binary searches assume this
        /// order and assume that elements in one list don't overlap.
        /// </summary>
        private readonly Dictionary<CalendarDurationType, SortedList<DateTime, ReportCalendarElement>>
            _elementsByDuration =
                new Dictionary<CalendarDurationType, SortedList<DateTime, ReportCalendarElement>>();

        /// <summary>
        /// Holds only elements that were accepted into a sorted list.
        /// </summary>
        private readonly Dictionary<CalendarElementIdentity, ReportCalendarElement> _elementsById =
            new Dictionary<CalendarElementIdentity, ReportCalendarElement>();

        /// <summary>
        /// Keyed by each duration type's Id string and filled when that type first appears in the
        /// input.
        /// </summary>
        private readonly Dictionary<string, CalendarDurationType> _durationTypes =
            new Dictionary<string, CalendarDurationType>();

        public CalendarIdentity Id { get; }
        public string Name { get; }
        public string Description { get; }

        /// <summary>
        /// Starts at MaxValue so the first element's start date always replaces it; EndDate starts
        /// at MinValue for the same reason. The constructor rejects empty input, so at least one
        /// element sets both.
        /// </summary>
        public DateTime StartDate { get; } = DateTime.MaxValue;

        public DateTime EndDate { get; } = DateTime.MinValue;

        public CalendarDurationType YearDuration { get; }

        public IEnumerable<CalendarDurationType> DurationTypes => _elementsByDuration.Keys;

        /// <summary>
        /// Set as soon as any element carries a non-default time hierarchy, even when that element
        /// is later skipped as a duplicate.
        /// </summary>
        public bool AlternateTimeHierarchiesExist { get; private set; }

        public SourceCalendar(CalendarIdentity id, string name, string description,
            IEnumerable<ReportCalendarElement> calendarElements)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (calendarElements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(calendarElements));
            }

            Id = id;
            Name = name;
            Description = description;

            foreach (var period in calendarElements)
            {
                if (period.TimeHierarchyIdentity != null && !period.TimeHierarchyIdentity.IsDefault)
                {
                    AlternateTimeHierarchiesExist = true;
                }

                SortedList<DateTime, ReportCalendarElement> domain;
                // A duration type seen for the first time gets its own list and is registered by
                // Id. If it is a year type and no year type has been found yet, it also becomes
                // YearDuration. So YearDuration is the first year type in input order, or null.
                if (!_elementsByDuration.TryGetValue(period.DurationType, out domain))
                {
                    domain = new SortedList<DateTime, ReportCalendarElement>();
                    _elementsByDuration.Add(period.DurationType, domain);

                    if (!_durationTypes.ContainsKey(period.DurationType.Id))
                    {
                        _durationTypes.Add(period.DurationType.Id, period.DurationType);
                    }
                    if (YearDuration == null && period.DurationType.IsYear)
                    {
                        YearDuration = period.DurationType;
                    }
                }

                if (period.StartDate < StartDate)
                {
                    StartDate = period.StartDate;
                }

                if (period.EndDate > EndDate)
                {
                    EndDate = period.EndDate;
                }

                // A repeated end date within one duration type is an error for a default-hierarchy
                // element. For an alternate-hierarchy element it is skipped, so the element
                // already stored at that end date stays, and the later one is neither listed nor
                // indexed by id.
                if (domain.ContainsKey(period.EndDate))
                {
                    if ((period.TimeHierarchyIdentity == null || period.TimeHierarchyIdentity.IsDefault))
                    {
                        throw new DataAdapterException(
                            "Calendar contains multiple elements with the same duration type and end date.");
                    }
                }
                else
                {
                    domain.Add(period.EndDate, period);
                    // TryAdd keeps the first element stored for a repeated identity.
                    _elementsById.TryAdd(period.CalendarElementId, period);
                }
            }
        }

        private const Int32 ItemNotFound = -1;

        /// <summary>
        /// The start is compared with the full date and time, but the end only with the date part,
        /// so any time on the last day counts as inside. Example: EndDate is 31 Dec 00:00 and the
        /// date is 31 Dec 18:00; date.Date equals EndDate, so the result is true.
        /// </summary>
        public Boolean Contains(DateTime date)
        {
            return date >= StartDate && date.Date <= EndDate;
        }

        /// <summary>
        /// Returns null rather than an empty sequence for a duration type this calendar lacks. The
        /// values come in end-date order.
        /// </summary>
        public IEnumerable<ReportCalendarElement> Elements(CalendarDurationType durationType)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }
            var list = GetList(durationType);
            return list?.Values;
        }

        /// <summary>
        /// An exact key match on the full DateTime, so a date with a time part matches only an end
        /// date with the same time. Returns null when there is no match or the type is absent.
        /// </summary>
        public ReportCalendarElement GetElementByEndDate(CalendarDurationType durationType, DateTime endDate)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }
            CheckDate(endDate, nameof(endDate));
            ReportCalendarElement element = null;
            var list = GetList(durationType);
            list?.TryGetValue(endDate, out element);
            return element;
        }

        public ReportCalendarElement GetElement(CalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }
            _elementsById.TryGetValue(identity, out var result);
            return result;
        }

        public ReportCalendarElement GetElement(CalendarDurationType durationType, DateTime date)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }
            CheckDate(date, nameof(date));
            //need to do a quick check for using more finer grained element's end date view
            //e.g if Q1 Fiscal calendar was Dec to Feb so Dec 31 belonged to "Q1" and not "Q0"
            //then user's expectation would be that it can view it as Dec 31 belonging to Q1 element
            var result = GetElementByEndDate(durationType, date);
            if (result != null)
            {
                return result;
            }

            // The fallback scans in end-date order and returns the first element that contains the
            // date. It returns null when none does or the duration type is absent.
            var list = GetList(durationType);
            return list?.Values.FirstOrDefault(e => e.Contains(date));
        }

        public ReportCalendarElement GetElement(CalendarDurationType durationType, DateTime date, Int32 offset)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }
            CheckDate(date, nameof(date));

            SortedList<DateTime, ReportCalendarElement> list = GetList(durationType);
            if (list == null)
            {
                return null;
            }

            // The binary search returns -1 when the date falls in a gap between this type's
            // elements.
            Int32 index = GetIndex(list.Values, date);
            if (index < 0)
            {
                return null;
            }

            // Example with monthly elements: a date in March gives index 2. Offset -1 gives
            // February, and offset -3 gives -1, which returns null.
            Int32 newIndex = index + offset;

            if (newIndex < 0 || newIndex >= list.Count)
            {
                return null;
            }

            return list.Values[newIndex];
        }

        /// <summary>
        ///     <para>Get element of type <paramref name="durationType" /> relative to <paramref name="relativeToDurationType" />.</para>
        /// </summary>
        public ReportCalendarElement GetElement(CalendarDurationType durationType,
            CalendarDurationType relativeToDurationType, DateTime date, Int32 offset)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }

            if (relativeToDurationType == null)
            {
                throw new ArgumentNullException(nameof(relativeToDurationType));
            }
            CheckDate(date, nameof(date));

            if (relativeToDurationType.Rank <= durationType.Rank)
            {
                throw new ArgumentException(
                    "Value must be a larger duration than the new duration type being requested.",
                    nameof(relativeToDurationType));
            }

            // If no coarser element holds the date, ConvertElement receives null and throws
            // ArgumentNullException.
            var relativeToElement = GetElement(relativeToDurationType, date);
            var newDurationTypeElements = ConvertElement(relativeToElement, durationType);
            var index = GetIndex(newDurationTypeElements, date);
            // The offset wraps around inside the coarser element. Example with a quarter of three
            // months and a date in month two (index 1): offset 4 gives 4 % 3 = 1 and index 2.
            // Offset -5 gives -5 % 3 = -2, so newIndex is -1, which becomes 3 + (-1 % 3) = 2. Both
            // land on the third month.
            var newIndex = index + (offset % newDurationTypeElements.Count);

            if (newIndex < 0)
            {
                newIndex = newDurationTypeElements.Count + (newIndex % newDurationTypeElements.Count);
            }
            else if (newIndex > (newDurationTypeElements.Count - 1))
            {
                newIndex %= newDurationTypeElements.Count;
            }

            return newDurationTypeElements[newIndex];
        }

        /// <summary>
        /// Returns the element's index minus the date's index in the same duration-type list, so
        /// later elements give positive values. Example: the date falls in March (2) and the
        /// element is May (4), which gives 2.
        /// </summary>
        public Int32 GetOffset(ReportCalendarElement element, DateTime date)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            // Compares the element's calendar id with this calendar's Id, so an element from
            // another calendar is rejected even when it has a matching duration type.
            if (!element.CalendarId.Equals(Id))
            {
                throw new ArgumentException("Element isn't part of this calendar.", nameof(element));
            }
            CheckDate(date, nameof(date));
            SortedList<DateTime, ReportCalendarElement> list = GetList(element.DurationType);
            if (list == null)
            {
                throw new ArgumentException("Element has an unexpected DurationType.", nameof(element));
            }
            Int32 actualIndex = GetIndex(list.Values, date);
            Int32 elementsIndex = GetIndex(list.Values, element);
            if (actualIndex < 0)
            {
                throw new ArgumentException(
                    "Value is outside of the date range for the calendar for the specified duration type.", nameof(date));
            }
            return elementsIndex - actualIndex;
        }

        /// <summary>
        /// Gives the date's 1-based position among the finer elements inside relativeToElement, or
        /// -1 when the date is in none of them. Example: a date in the third month of a quarter
        /// gives index 2 and ordinal 3.
        /// </summary>
        public Int32 GetElementOrdinal(CalendarDurationType durationType, ReportCalendarElement relativeToElement,
            DateTime date)
        {
            if (relativeToElement == null)
            {
                throw new ArgumentNullException(nameof(relativeToElement));
            }

            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }

            if (relativeToElement.DurationType.Rank <= durationType.Rank)
            {
                throw new ArgumentException(
                    "Value's duration type must be a larger duration than the duration type being requested.",
                    nameof(relativeToElement));
            }
            CheckDate(date, nameof(date));

            var newDurationTypeElements = ConvertElement(relativeToElement, durationType);
            var index = GetIndex(newDurationTypeElements, date);
            return GetOrdinalFromIndex(index);
        }

        public Int32 GetElementOrdinal(CalendarDurationType durationType,
            CalendarDurationType relativeToDurationType, DateTime date)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }

            if (relativeToDurationType == null)
            {
                throw new ArgumentNullException(nameof(relativeToDurationType));
            }

            if (relativeToDurationType.Rank <= durationType.Rank)
            {
                throw new ArgumentException("Value must be a larger duration than the descendent duration.",
                    nameof(relativeToDurationType));
            }
            // GetElement checks the date range here, so this overload does no separate CheckDate.
            var relativeToElement = GetElement(relativeToDurationType, date);
            if (relativeToElement == null)
            {
                throw new ArgumentException("No element exists for the specified date and duration type.",
                    nameof(date));
            }

            return GetElementOrdinal(durationType, relativeToElement, date);
        }

        /// <summary>
        /// Gives the position across the whole calendar for this duration type rather than within a
        /// coarser element.
        /// </summary>
        public Int32 GetElementOrdinal(CalendarDurationType durationType, DateTime date)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }
            CheckDate(date, nameof(date));
            var list = GetList(durationType);
            var index = GetIndex(list.Values, date);
            return GetOrdinalFromIndex(index);
        }

        /// <summary>
        /// The ordinal is 1-based. Zero or a negative value throws, and a value past the last
        /// element returns null.
        /// </summary>
        public ReportCalendarElement GetElementByOrdinal(CalendarDurationType durationType, Int32 ordinal)
        {
            return GetElementByOrdinalInternal(durationType, ordinal);
        }

        public ReportCalendarElement GetElementByOrdinal(CalendarDurationType durationType,
            CalendarDurationType relativeToDurationType, Int32 ordinal, DateTime date)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }

            if (relativeToDurationType == null)
            {
                throw new ArgumentNullException(nameof(relativeToDurationType));
            }

            if (ordinal <= Int32.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(ordinal), "Value must be greater than int.MinValue.");
            }
            CheckDate(date, nameof(date));
            if (relativeToDurationType.Rank <= durationType.Rank)
            {
                throw new ArgumentException("Value must be a larger duration than the descendent duration.",
                    nameof(relativeToDurationType));
            }
            var relativeToElement = GetElement(relativeToDurationType, date);
            if (relativeToElement == null)
            {
                throw new ArgumentException("No element exists for the specified date and duration type.",
                    nameof(date));
            }

            // The ordinal is 1-based within the coarser element that holds the date. Example: with
            // a quarter of three months, ordinal 2 gives the second month, and ordinal 4 returns
            // null.
            var newDurationTypeElements = GetElements(relativeToElement, durationType).ToList();
            if (ordinal > newDurationTypeElements.Count)
            {
                return null;
            }

            return newDurationTypeElements[ordinal - 1];
        }

        public IEnumerable<ReportCalendarElement> GetElements(ReportCalendarElement element,
            CalendarDurationType newDurationType)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (newDurationType == null)
            {
                throw new ArgumentNullException(nameof(newDurationType));
            }

            // This is the reverse of the other rank checks: the new type must rank strictly lower
            // than the element's own type, and equal ranks are rejected.
            if (newDurationType.Rank >= element.DurationType.Rank)
            {
                throw new ArgumentException(
                    "Value must be a smaller duration than the element's duration.",
                    nameof(newDurationType));
            }

            return ConvertElement(element, newDurationType);
        }

        private static Int32 GetOrdinalFromIndex(Int32 index)
        {
            // Turns a 0-based index into a 1-based ordinal and keeps -1 as -1. Example: index 0
            // gives 1.
            return index == ItemNotFound ? ItemNotFound : (index + 1);
        }

        private static Int32 GetIndex(IList<ReportCalendarElement> elements, ReportCalendarElement element)
        {
            // GetIndex<T> passes the list element as the lambda's first argument and the sought
            // element as its second. The result is therefore the sought end date compared with the
            // list element's end date: negative when the sought one is earlier, which moves the
            // search into the lower half.
            return GetIndex<ReportCalendarElement>(elements, element,
                (searchElement, listElement) => listElement.EndDate.CompareTo(searchElement.EndDate));
        }

        private static Int32 GetIndex(IList<ReportCalendarElement> elements, DateTime date)
        {
            // Returns -1 when the date is before the element's start, which moves the search
            // lower. Returns 1 when the date's day is after the element's end, which moves it
            // higher. Returns 0 when the element contains the date.
            Func<ReportCalendarElement, DateTime, Int32> compare = (e, dt) =>
            {
                if (dt < e.StartDate)
                {
                    return -1;
                }

                if (dt.Date > e.EndDate)
                {
                    return 1;
                }

                return 0;
            };

            return GetIndex(elements, date, compare);
        }

        /// <summary>
        /// A plain binary search. A negative comparison moves hi below the midpoint and a positive
        /// one moves lo above it. It returns -1 when nothing matches, including for an empty list,
        /// where hi starts at -1.
        /// </summary>
        private static Int32 GetIndex<T>(IList<ReportCalendarElement> elements, T value,
            Func<ReportCalendarElement, T, Int32> compare)
        {
            Int32 lo = 0;
            Int32 hi = elements.Count - 1;
            while (lo <= hi)
            {
                // Written as lo + (hi - lo) / 2 rather than (lo + hi) / 2 so the sum can't
                // overflow Int32.
                Int32 c = lo + ((hi - lo) / 2);
                var result = compare(elements[c], value);

                if (result == 0)
                {
                    return c;
                }

                if (result < 0)
                {
                    hi = c - 1;
                }
                else
                {
                    lo = c + 1;
                }
            }

            return ItemNotFound;
        }

        private ReportCalendarElement GetElementByOrdinalInternal(CalendarDurationType durationType, Int32 ordinal)
        {
            if (durationType == null)
            {
                throw new ArgumentNullException(nameof(durationType));
            }

            if (ordinal <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(ordinal),
                    "Value must be a positive, 1-based ordinal for a calendar element.");
            }

            var list = GetList(durationType);
            // When the ordinal is past the end it returns null instead of throwing. Example: 12
            // elements and ordinal 13 give null, while ordinal 12 gives the last element.
            if (list.Values.Count < ordinal)
            {
                return null;
            }

            return list.Values.ElementAt(ordinal - 1);
        }

        /// <summary>
        /// Collects the elements of a finer duration type that the given element contains. Callers
        /// use the result as an index space for binary search and ordinals.
        /// </summary>
        private IList<ReportCalendarElement> ConvertElement(ReportCalendarElement element,
            CalendarDurationType newDurationType)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (newDurationType == null)
            {
                throw new ArgumentNullException(nameof(newDurationType));
            }

            if (element.DurationType.Rank <= newDurationType.Rank)
            {
                throw new ArgumentException(
                    "Duration\u00A0type's\u00A0period\u00A0of\u00A0time\u00A0must\u00A0be\u00A0less\u00A0than\u00A0the\u00A0element's\u00A0duration\u00A0type.",
                    nameof(newDurationType));
            }

            // A finer type that has no list in this calendar throws here instead of returning an
            // empty result.
            var list = GetList(newDurationType);
            if (list == null)
            {
                throw new ArgumentException("This\u00A0calendar\u00A0doesn't\u00A0contain\u00A0any\u00A0elements\u00A0for\u00A0the\u00A0duration\u00A0type.",
                    nameof(newDurationType));
            }

            var elements = new List<ReportCalendarElement>();
            // Each contained element is added in the list's end-date order, so the result keeps
            // that order.
            for (Int32 i = 0; i < list.Count; i++)
            {
                Boolean found = false;
                if (element.Contains(list.Values[i]))
                {
                    found = true;
                    elements.Add(list.Values[i]);
                }
                else if (found)
                {
                    break;
                }
            }

            return elements;
        }

        /// <summary>
        /// Returns null when the calendar has no elements of this duration type; callers check for
        /// that themselves.
        /// </summary>
        private SortedList<DateTime, ReportCalendarElement> GetList(CalendarDurationType durationType)
        {
            _elementsByDuration.TryGetValue(durationType, out var list);
            return list;
        }

        private void CheckDate(DateTime date, string parameterName)
        {
            // Applies the same range test as Contains, so a time on the last day passes while
            // anything before StartDate fails.
            if (!Contains(date))
            {
                throw new ArgumentOutOfRangeException(parameterName,
                    "Value is outside of the date range for this calendar.");
            }
        }

        /// <summary>
        /// Returns the first duration type registered under this id, or null when the id is
        /// unknown.
        /// </summary>
        public CalendarDurationType GetDurationType(string id)
        {
            _durationTypes.TryGetValue(id, out var result);
            return result;
        }
    }
}
