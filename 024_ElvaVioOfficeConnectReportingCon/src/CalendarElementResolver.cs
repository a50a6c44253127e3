/*
 * Turns calendar element identities into concrete element identities for a given date. Absolute
 * identities pass through unchanged, relative ones are looked up one by one against the date, and
 * date part identities are resolved only when the input holds nothing else. Date parts are grouped
 * by duration type and ordered by rank. Parts at or above the year duration pick a set of years,
 * otherwise the year containing the date is used. Finer parts are then resolved inside each of
 * those years, and when several finer duration types remain, their results are expanded to the
 * finest one and intersected. Identities whose elements cannot be found go to the result's unknown
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    ///  Handles resolution of calendar element identities.
    /// </summary>
    /// <remarks>The CalendarElementResolver class is intended to bridge the code between the WorkBookController and the control access layer.</remarks>
    public class CalendarElementResolver : ICalendarElementResolver
    {
        #region Data Members        

        /// <summary>
        /// Supplies duration type metadata, namely the types behind duration type ids and a
        /// calendar's year duration, whose Rank values drive every comparison in the date part
        /// logic.
        /// </summary>
        private readonly ICalendarInfoProviderAsync calendarInfoProvider;
        /// <summary>
        /// Looks up concrete calendar elements by identity, by ordinal, by offset from a date, or
        /// as the elements of one duration contained in another element.
        /// </summary>
        private readonly ICalendarElementAccessAsync calendarElementAccess;        
        #endregion

        #region C'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarElementResolver"/> class.
        /// </summary>
        /// <param name="calendarInfoProvider">The calendar info provider.</param>
        /// <param name="calendarElementAccess">The calendar alement access.</param>
        public CalendarElementResolver(ICalendarInfoProviderAsync calendarInfoProvider, ICalendarElementAccessAsync calendarElementAccess)
        {
            // Throw.IfNull hands back the argument it checked, so both dependencies are validated
            // once here and the async methods use them without further null checks.
            this.calendarInfoProvider = ElvaVio.Common.Throw.IfNull(calendarInfoProvider, nameof(calendarInfoProvider));
            this.calendarElementAccess = ElvaVio.Common.Throw.IfNull(calendarElementAccess, nameof(calendarElementAccess));            
        }
        #endregion

        #region Public Members        

        /// <summary>
        /// Resolves the identities to explicit <paramref name="relativeDate"/> if the identities are either relative or a set of date parts.
        /// </summary>
        /// <param name="identities">The identities.</param>
        /// <param name="relativeDate">The set date.</param>
        /// <returns>An array of resolved caledar identities.</returns>
        public async Task<IEnumerable<CalendarElementIdentity>> ResolveCalendarIdentitiesAsync(IEnumerable<CalendarElementIdentity> identities, DateTime relativeDate)
        {
            FilteredElementIdentitySet identitySet = await this.GetResolvedCalendarIdentitySetAsync(identities, relativeDate).ConfigureAwait(false);
            // Cast is lazy, so the returned sequence reads the set's FilteredIdentities list when
            // it is enumerated; the set's unknown lists are discarded on this path.
            return identitySet.FilteredIdentities.Cast<CalendarElementIdentity>();
        }

        /// <summary>
        /// Resolves the identities to explicit <paramref name="relativeDate"/> if the identities are either relative or a set of date parts.
        /// </summary>
        /// <param name="identities">The identities.</param>
        /// <param name="relativeDate">The set date.</param>
        /// <returns>List of resolved caledar identities.</returns>
        public async Task<FilteredElementIdentitySet> GetResolvedCalendarIdentitySetAsync(IEnumerable<CalendarElementIdentity> identities, DateTime relativeDate)
        {
            // Only the sequence itself is checked. A null element fails both type tests and is
            // added to FilteredIdentities as if it were absolute.
            Throw.IfNull(identities, nameof(identities));

            // Date parts that were found on their own against relativeDate; they are held back
            // because they are resolved together only after the loop.
            var dateParts = new List<DatePartCalendarElementIdentity>();
            FilteredElementIdentitySet identitySet = new FilteredElementIdentitySet();
            // Set by any identity that is not a date part, whether it was found or not, and it
            // blocks date part resolution below.
            bool processedAbsoluteOrRelativeId = false;

            foreach (CalendarElementIdentity id in identities)
            {
                var datePart = id as DatePartCalendarElementIdentity;
                if (datePart != null)
                {
                    // This lookup only checks that the date part exists for relativeDate; the
                    // returned element is not used, and the part is resolved later together with
                    // the others.
                    ReportCalendarElement element = await this.calendarElementAccess.GetElementAsync(datePart, relativeDate).ConfigureAwait(false);
                    if (element == null)
                    {
                        identitySet.UnknownDateParts.Add(datePart);
                    }
                    else
                    {
                        dateParts.Add(datePart);
                    }
                }
                else
                {
                    processedAbsoluteOrRelativeId = true;

                    RelativeCalendarElementIdentity relativeIdentity = id as RelativeCalendarElementIdentity;
                    if (relativeIdentity != null)
                    {
                        ReportCalendarElement relativeElement = await this.calendarElementAccess.GetElementAsync(relativeIdentity, relativeDate).ConfigureAwait(false);
                        if (relativeElement != null)
                        {
                            // The relative identity is replaced by the identity of the element it
                            // points to for relativeDate.
                            identitySet.FilteredIdentities.Add(relativeElement.CalendarElementId);
                        }
                        else
                        {
                            identitySet.UnknownRelativeCalendarIdentities.Add(relativeIdentity);
                        }
                    }
                    else
                    {
                        // Anything that is neither a date part nor relative is treated as absolute
                        // and kept as it is.
                        identitySet.FilteredIdentities.Add(id);
                    }
                }
            }

            // Date parts are resolved only when every identity was a date part and at least one of
            // them was found. For input {known date part, absolute X} the result holds only X, and
            // the date part appears in neither FilteredIdentities nor UnknownDateParts. The zero
            // check also keeps ResolveDatePartsAsync from throwing on empty input.
            if (identitySet.FilteredIdentities.Count > 0 || processedAbsoluteOrRelativeId || dateParts.Count == 0)
            {
                return identitySet;
            }

            (IEnumerable<CalendarElementIdentity> resolvedParts, List<DatePartCalendarElementIdentity> unknownDateParts) = await this.ResolveDatePartsAsync(dateParts, relativeDate).ConfigureAwait(false);
            // FilteredIdentities is empty when execution reaches this point, so afterwards it
            // holds only identities produced from date parts.
            identitySet.FilteredIdentities.AddRange(resolvedParts);

            // Supplements unknown element identities returned by ResolveDatePartsAsync method with those from the previous step.
            unknownDateParts.ForEach(p => identitySet.UnknownDateParts.Add(p));

            return identitySet;
        }

        /// <summary>
        /// Resolves the date parts to explicit <paramref name="date"/>.
        /// </summary>
        /// <param name="dateParts">The date parts.</param>
        /// <param name="date">The date.</param>
        /// <returns>Enumeration of resolved calendar elements.</returns>
        /// <remarks>
        /// The method assums identities represent Date Parts.
        /// </remarks>
        internal async Task<IEnumerable<CalendarElementIdentity>> ResolveDateParts(IEnumerable<DatePartCalendarElementIdentity> dateParts, DateTime date)
        {
            (IEnumerable<CalendarElementIdentity> resolvedParts, _) = await this.ResolveDatePartsAsync(dateParts, date).ConfigureAwait(false);
            // Runs the same date part resolution without the per-part existence check and drops
            // the parts that could not be resolved; empty input throws ArgumentException.
            return resolvedParts;
        }
        #endregion

        #region Nested classes and enumerations

        /// <summary>
        /// Pairs one date part with the elements it resolves to. ResolvePartByYearAsync appends one
        /// element per year, so a part resolved across several years collects several elements.
        /// </summary>
        private class DatePartPair
        {
            public DatePartPair(DatePartCalendarElementIdentity identity)
            {
                this.Identity = identity;
            }

            public DatePartCalendarElementIdentity Identity { get; }

            public List<ReportCalendarElement> ResolvedElements { get; } = new List<ReportCalendarElement>();
        }

        /// <summary>
        /// Groups the date parts that share one duration type. The list of sets is kept in
        /// ascending Rank order, which GetYearSet and IntersectParts depend on.
        /// </summary>
        private class DatePartSet
        {
            public DatePartSet(CalendarDurationType durationType, IList<DatePartPair> parts)
            {
                this.Parts = parts;
                this.DurationType = durationType;
            }

            public IList<DatePartPair> Parts { get; set; }

            public CalendarDurationType DurationType { get; set; }
        }
        #endregion

        #region Private Implementation

        /// <summary>
        /// Resolves the date parts to explicit <paramref name="date"/>.
        /// </summary>
        /// <param name="dateParts">The dates.</param>
        /// <param name="date">The date.</param>
        /// <returns>A tuple consisting of resolved calendar elements identities and a list of date parts
        /// whose identities couldn't be resolved.</returns>
        private async Task<(IEnumerable<CalendarElementIdentity>, List<DatePartCalendarElementIdentity>)> ResolveDatePartsAsync(IEnumerable<DatePartCalendarElementIdentity> dateParts, DateTime date)
        {
            // Both the public path and ResolveDateParts reach here, and only the latter can pass
            // an empty sequence.
            if (dateParts.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(dateParts));
            }

            var unknownStandaloneParts = new List<DatePartCalendarElementIdentity>();
            // Duration types are fetched once for all distinct ids and keyed by Id. The dictionary
            // indexer in the grouping throws if the provider leaves out a requested id.
            var durationTypes = (await this.calendarInfoProvider.GetDurationTypesAsync(dateParts.Select(d => d.DurationTypeId).Distinct()).ConfigureAwait(false))
                .ToDictionary(d => d.Id);
            // Ascending Rank puts the finest duration first and the largest last; the comparisons
            // with the year Rank below treat a higher Rank as a longer duration.
            var datePartSets = dateParts
                .GroupBy(p => durationTypes[p.DurationTypeId], p => new DatePartPair(p))
                .Where(p => p.Key != null)
                .OrderBy(p => p.Key.Rank)
                .Select(p => new DatePartSet(p.Key, p.ToList()))
                .ToList();

            // All date parts are always resolved in the Year calendar. If the calendar has Year and Day date parts in its hierarchy,
            // then there should be a guarantee to successly resolve date parts of the two durations in that calendar.
            CalendarIdentity calendarId = dateParts.First().CalendarId;
            // The calendar is taken from the first part only, so every part is resolved in that
            // calendar.
            CalendarDurationType yearDuration = await this.calendarInfoProvider.GetYearDurationAsync(calendarId).ConfigureAwait(false);
            if (yearDuration == null)
            {
                // A calendar without a year duration yields no identities, and none of the parts
                // is reported as unknown.
                return (Array.Empty<CalendarElementIdentity>(), new List<DatePartCalendarElementIdentity>());
            }

            // This must be computed before GetYearSet runs, because that call removes the
            // year-sized and larger sets from datePartSets.
            bool hasYearOrLargerParts = datePartSets.Any(s => s.DurationType.Rank >= yearDuration.Rank);
            // Collects the years selected by parts at or above the year duration. Parts that fail
            // to resolve are recorded in unknownStandaloneParts.
            HashSet<ReportCalendarElement> yearSet = await this.GetYearSet(date, yearDuration, datePartSets, unknownStandaloneParts).ConfigureAwait(false);
            if (!hasYearOrLargerParts)
            {
                // Without any Year or larger date part, the finer parts are resolved within the year that contains the date.
                ReportCalendarElement currentYear = await this.calendarElementAccess.GetElementAsync(calendarId, yearDuration, date, 0).ConfigureAwait(false);
                // If no year contains the date, yearSet stays empty and every finer part ends up
                // with no resolved elements.
                if (currentYear != null)
                {
                    yearSet.Add(currentYear);
                }
            }

            var resolvedPartIdentities = new List<CalendarElementIdentity>();
            foreach (ReportCalendarElement year in yearSet)
            {
                // A non-empty list here means finer parts remain after GetYearSet. Each of them is
                // resolved once per year, and the results accumulate in its ResolvedElements.
                if (datePartSets.Count > 0)
                {
                    foreach (DatePartSet set in datePartSets)
                    {
                        foreach (DatePartPair part in set.Parts)
                        {
                            await this.ResolvePartByYearAsync(date, year, part).ConfigureAwait(false);
                        }
                    }

                    // The year's own identity is skipped because the finer parts narrow it down.
                    continue;
                }

                // Found an exact date part match on Year duration.
                resolvedPartIdentities.Add(year.CalendarElementId);
            }

            // One remaining duration type needs no intersection, so every element resolved in
            // every year is returned.
            if (datePartSets.Count == 1)
            {
                foreach (DatePartPair part in datePartSets[0].Parts)
                {
                    resolvedPartIdentities.AddRange(part.ResolvedElements.Select(r => r.CalendarElementId));
                }
            }
            else if (datePartSets.Count > 1)
            {
                // Example: Quarter ordinal 1 and Month ordinal 2 with no year part. Both resolve
                // inside the current year, the quarter is expanded to its months, and the
                // intersection keeps only month 2.
                HashSet<CalendarElementIdentity> resolvedIdentities = await this.IntersectParts(datePartSets).ConfigureAwait(false);
                resolvedPartIdentities.AddRange(resolvedIdentities);
            }

            return (resolvedPartIdentities, unknownStandaloneParts);
        }

        /// <summary>
        /// Walks the sets from the largest duration down and stops at the first set finer than the
        /// year, so only year-sized and larger sets are consumed and removed. Walking backwards
        /// keeps RemoveAt from shifting indices still to be visited. Years coming from several
        /// larger parts are united, not intersected.
        /// </summary>
        private async Task<HashSet<ReportCalendarElement>> GetYearSet(DateTime date, CalendarDurationType yearDuration, List<DatePartSet> datePartSets, List<DatePartCalendarElementIdentity> unresolvedStandaloneParts)
        {
            var years = new HashSet<ReportCalendarElement>();
            for (int i = datePartSets.Count - 1; i >= 0; i--)
            {
                DatePartSet set = datePartSets[i];
                if (set.DurationType.Rank > yearDuration.Rank)
                {
                    // the duration of the date part is greater than the year duration. We are attempting to resolve an ancestor to the year.
                    foreach (DatePartPair part in set.Parts)
                    {
                        // A part above the year is resolved on its own against date, then expanded
                        // to every year element it contains.
                        var standaloneResolved = await this.ResolvePart(date, part.Identity).ConfigureAwait(false);
                        if (standaloneResolved == null)
                        {
                            unresolvedStandaloneParts.Add(part.Identity);
                        }

                        IEnumerable<ReportCalendarElement> elements = await this.calendarElementAccess.GetElementsAsync(standaloneResolved, yearDuration).ConfigureAwait(false);
                        foreach (ReportCalendarElement element in elements)
                        {
                            if (element != null)
                            {
                                years.Add(element);
                            }
                        }
                    }

                    datePartSets.RemoveAt(i);
                }
                else if (set.DurationType.Rank == yearDuration.Rank)
                {
                    // the duration of the date part is the same as the year duration. It should resolve directly.
                    foreach (DatePartPair part in set.Parts)
                    {
                        var elementResolved = await this.ResolvePart(date, part.Identity).ConfigureAwait(false);
                        if (elementResolved != null)
                        {
                            // A year-sized part resolves straight to a year element.
                            years.Add(elementResolved);
                        }
                        else
                        {
                            unresolvedStandaloneParts.Add(part.Identity);
                        }
                    }

                    datePartSets.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }

            return years;
        }

        /// <summary>
        /// Resolves one finer part inside one year, using the year's duration type as the parent.
        /// An absolute part takes the element with its ordinal in that year. A relative part first
        /// finds the ordinal of the element containing date within date's own year, takes the
        /// element with that ordinal in the target year, then applies Offset from that element's
        /// end date. If date lies in element 5 and Offset is -1, the anchor is element 5 of the
        /// target year and the result is the element Offset -1 moves to from its end date.
        /// </summary>
        private async Task ResolvePartByYearAsync(DateTime date, ReportCalendarElement year, DatePartPair part)
        {
            // The duration type is fetched on each call, once per part per year.
            var durationType = (await this.calendarInfoProvider.GetDurationTypesAsync(new[] { part.Identity.DurationTypeId }).ConfigureAwait(false)).First();

            if (!part.Identity.IsRelative)
            {
                // Passing year.EndDate selects the parent element inside this year for the ordinal
                // lookup.
                part.ResolvedElements.Add(await this.calendarElementAccess.GetElementByOrdinalAsync(year.CalendarId, durationType, year.DurationType, part.Identity.Ordinal, year.EndDate).ConfigureAwait(false));
            }
            else
            {
                var ordinal = await this.calendarElementAccess.GetElementOrdinalAsync(year.CalendarId, durationType, year.DurationType, date).ConfigureAwait(false);
                var ancestor = await this.calendarElementAccess.GetElementByOrdinalAsync(year.CalendarId, durationType, year.DurationType, ordinal, year.EndDate).ConfigureAwait(false);
                part.ResolvedElements.Add(await this.calendarElementAccess.GetElementAsync(year.CalendarId, durationType, year.DurationType, ancestor.EndDate, part.Identity.Offset).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Relies on the ascending order: the first set holds the finest remaining duration, and
        /// the elements of every other set are expanded to elements of that duration so all sets
        /// hold comparable identities.
        /// </summary>
        private async Task<HashSet<CalendarElementIdentity>> IntersectParts(List<DatePartSet> datePartSets)
        {
            CalendarDurationType smallestDuration = datePartSets[0].DurationType;

            HashSet<CalendarElementIdentity>[] sets = new HashSet<CalendarElementIdentity>[datePartSets.Count];
            for (int i = 0; i < sets.Length; i++)
            {
                sets[i] = new HashSet<CalendarElementIdentity>();
                if (datePartSets[i].DurationType == smallestDuration)
                {
                    sets[i].UnionWith(datePartSets[i].Parts.SelectMany(e => e.ResolvedElements).Select(r => r.CalendarElementId));
                }
                else
                {
                    foreach (var e in datePartSets[i].Parts)
                    {
                        foreach (var r in e.ResolvedElements)
                        {
                            sets[i].UnionWith((await this.calendarElementAccess.GetElementsAsync(r, smallestDuration).ConfigureAwait(false)).Select(element => element.CalendarElementId));
                        }
                    }
                }
            }

            // The last set is reused as the result and narrowed by all the others, so an empty set
            // anywhere empties the result.
            HashSet<CalendarElementIdentity> result = sets[sets.Length - 1];
            for (int i = sets.Length - 2; i >= 0; i--)
            {
                result.IntersectWith(sets[i]);
            }

            return result;
        }

        /// <summary>
        /// Resolves a part against date without reference to a year, either inside its parent
        /// duration when it has one or across the whole calendar.
        /// </summary>
        private async Task<ReportCalendarElement> ResolvePart(DateTime date, DatePartCalendarElementIdentity part)
        {
            // The first returned type is taken as the part's own duration and a second one, if
            // present, as its parent.
            var durationTypes = (await this.calendarInfoProvider.GetDurationTypesAsync(new[] { part.DurationTypeId, part.ParentDurationTypeId }).ConfigureAwait(false)).ToArray();
            CalendarDurationType durationType = durationTypes[0];
            CalendarDurationType parentDurationType = durationTypes.Length > 1 ? durationTypes[1] : null;
            ReportCalendarElement element = null;
            if (parentDurationType != null)
            {
                if (part.IsRelative)
                {
                    // Relative with a parent: the element Offset away from the one containing
                    // date, within the parent duration.
                    element = await this.calendarElementAccess.GetElementAsync(part.CalendarId, durationType, parentDurationType, date, part.Offset).ConfigureAwait(false);
                }
                else
                {
                    // Absolute with a parent: the element with Ordinal inside the parent element
                    // that contains date.
                    element = await this.calendarElementAccess.GetElementByOrdinalAsync(part.CalendarId, durationType, parentDurationType, part.Ordinal, date).ConfigureAwait(false);
                }
            }
            else
            {
                if (part.IsRelative)
                {
                    element = await this.calendarElementAccess.GetElementAsync(part.CalendarId, durationType, date, part.Offset).ConfigureAwait(false);
                }
                else
                {
                    // Absolute without a parent does not depend on date at all.
                    element = await this.calendarElementAccess.GetElementByOrdinalAsync(part.CalendarId, durationType, part.Ordinal).ConfigureAwait(false);
                }
            }

            return element;
        }
        #endregion
    }
}
