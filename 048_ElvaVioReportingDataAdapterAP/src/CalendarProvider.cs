/*
 * Builds the report element tree for the time dimension: a root time node holding calendar
 * periods, plus optional context elements for period-to-date and beginning-balance. GetElementTree
 * starts CreateTree, which asks GetCalendars for the calendar list and then submits one
 * TimeRequest per calendar. Each TimeRequest result goes to CreateCalendarNode, which handles
 * either the standard year/quarter/month layout or custom strata. One durationTypeLookup
 * dictionary is shared by every calendar in a single build, so each duration type is created once
 * and reused by later calendars. Messages from every response are passed to ProcessMessages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;
using Calendar = ElvaVio.Planning.Client.Calendar;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class CalendarProvider : PlanningElementProvider
    {
        /// <summary>
        /// When true, calendar nodes get a context group. With several calendars, only the default
        /// calendar honours it.
        /// </summary>
        private readonly bool includeContextTimeElements;
        /// <summary>
        /// Read only in the custom-calendar path, where beginning-balance contexts are added from
        /// the default stratum onward.
        /// </summary>
        private readonly bool includeBeginningBalanceContexts;
        /// <summary>
        /// When false, GetCalendars sends no request and returns null, so CreateTree always takes
        /// the single-calendar path.
        /// </summary>
        private readonly bool isAlternateTimeHierarchySupported;

        /// <summary>
        /// Strings.TimeEntityTypeName is given to the base provider as this provider's entity type
        /// name.
        /// </summary>
        public CalendarProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, int sortOrder, bool includeContextTimeElements, bool includeBeginningBalanceContexts, bool isAlternateTimeHierarchySupported)
            : base(provider, elementFactory, Strings.TimeEntityTypeName, sortOrder)
        {
            this.isAlternateTimeHierarchySupported = isAlternateTimeHierarchySupported;
            this.includeContextTimeElements = includeContextTimeElements;
            this.includeBeginningBalanceContexts = includeBeginningBalanceContexts;
        }

        /// <summary>
        /// The data instance is not used: the tree depends only on what the planning provider
        /// returns and on the constructor flags.
        /// </summary>
        public override Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            return this.CreateTree(cancellationToken);
        }

        /// <summary>
        /// Returns null when the single-calendar path yields no calendar node. In the
        /// multi-calendar path it returns a time node even if no calendar adds a child.
        /// </summary>
        private async Task<ReportElementNode> CreateTree(CancellationToken cancellationToken)
        {
            ReportElementNode root = null;
            IEnumerable<Calendar> calendars = await this.GetCalendars(cancellationToken).ConfigureAwait(false);
            var durationTypeLookup = new Dictionary<string, PlanningCalendarDurationType>();
            // calendars?.Single() below throws unless the list holds exactly one calendar, so this
            // branch only works for a null list or a one-item list.
            if (calendars == null || calendars.HasOnlyOneItem())
            {
                // No CalendarId is set, so the provider's own calendar for the current version is
                // used.
                var timeResponse = await this.PlanningDataProvider.SubmitAsync(new TimeRequest(new Version { Option = VersionOption.Current }), cancellationToken).ConfigureAwait(false);
                this.ProcessMessages(timeResponse);
                var output = timeResponse?.Output;

                // Without a calendar list the name falls back to "Default" and the hierarchy
                // identity is null.
                ReportElementNode node = this.CreateCalendarNode(output, calendars?.Single().Name ?? "Default", this.includeContextTimeElements, null, durationTypeLookup);

                if (node != null)
                {
                    // Only the calendar node's children are placed under the time node, so this
                    // tree has no calendar level between time and years.
                    root = this.GetTimeNode();

                    foreach (ReportElementNode child in node.Children)
                    {
                        AppendChild(root, child);
                    }
                }
            }
            else
            {
                root = this.GetTimeNode();

                // The default calendar comes first, because true sorts before false in descending
                // order, and ties are broken by Id. The order matters because the first calendar
                // to need a duration type creates the shared entry that later calendars reuse.
                foreach (var calendar in calendars
                    .OrderByDescending(c => c.IsDefault)
                    .ThenBy(c => c.Id))
                {
                    var timeResponse = await this.PlanningDataProvider
                        .SubmitAsync(
                            new TimeRequest(new Version { Option = VersionOption.Current })
                            {
                                // The calendar id is formatted with the invariant culture so the
                                // request does not depend on the current locale.
                                CalendarId = calendar.Id.ToString(CultureInfo.InvariantCulture)
                            },
                            cancellationToken
                        ).ConfigureAwait(false);
                    var output = timeResponse?.Output;
                    this.ProcessMessages(timeResponse);

                    // Context elements are built only for the default calendar. The identity
                    // carries the calendar id and its default flag into every element and duration
                    // type created for it.
                    var node = this.CreateCalendarNode(output, calendar.Name, calendar.IsDefault && this.includeContextTimeElements, new PlanningTimeHierarchyIdentity(calendar.Id, calendar.IsDefault), durationTypeLookup);

                    // A calendar whose response has no periods is left out of the tree.
                    if (node != null)
                    {
                        AppendChild(root, node);
                    }
                }
            }

            return root;
        }

        /// <summary>
        /// Returns null when alternate hierarchies are off, or when the response or its output is
        /// null.
        /// </summary>
        private async Task<IEnumerable<Calendar>> GetCalendars(CancellationToken cancellationToken)
        {
            IEnumerable<Calendar> calendars = null;

            if (this.isAlternateTimeHierarchySupported)
            {
                CalendarResponse response = await this.PlanningDataProvider.SubmitAsync(new CalendarRequest(), cancellationToken).ConfigureAwait(false);
                CalendarOutput calendarOutput = response?.Output;
                calendars = calendarOutput?.Calendars;

                this.ProcessMessages(response);
            }

            return calendars;
        }

        /// <summary>
        /// Returns null for a missing output or an empty period list. Otherwise it returns a node
        /// named after the calendar, filled either by the fixed three-level standard layout or by
        /// the stratum-driven custom layout.
        /// </summary>
        private ReportElementNode CreateCalendarNode(TimeOutput output, string calendarName, bool includeContextTimeElements, PlanningTimeHierarchyIdentity timeHierarchyIdentity, Dictionary<string, PlanningCalendarDurationType> durationTypeLookup)
        {
            if (output == null || output.Periods.IsNullOrEmpty())
            {
                return null;
            }

            // The group is created on every call but is attached only when context elements are
            // requested.
            var contextGroup = new ReportElementTypeGroup(this.ElementFactory.TypeFactory.ContextElementType.Id, Strings.ContextEntityTypeName, KnownElementType.Special);

            var node = GetCalendarNode(calendarName, timeHierarchyIdentity);

            // Standard calendars are assumed to nest years, then quarters, then months, exactly
            // three levels deep; deeper periods are ignored.
            if (!output.IsCustomCalendar)
            {
                if (includeContextTimeElements)
                {
                    CreateStandardContextElements(AppendChild(node, contextGroup));
                }

                // Reuses a year type already created by an earlier calendar; otherwise it makes a
                // copy carrying this calendar's hierarchy identity.
                if (!durationTypeLookup.TryGetValue(PlanningCalendarDurationType.PlanningYear.Id, out var year))
                {
                    year = CreateDurationTypeWithTimehierarchy(PlanningCalendarDurationType.PlanningYear, timeHierarchyIdentity);
                    year.SetIsYear();
                    durationTypeLookup.Add(PlanningCalendarDurationType.PlanningYear.Id, year);
                }

                if (!durationTypeLookup.TryGetValue(PlanningCalendarDurationType.PlanningQuarter.Id, out var quarter))
                {
                    quarter = CreateDurationTypeWithTimehierarchy(PlanningCalendarDurationType.PlanningQuarter, timeHierarchyIdentity);
                    durationTypeLookup.Add(PlanningCalendarDurationType.PlanningQuarter.Id, quarter);
                }

                if (!durationTypeLookup.TryGetValue(PlanningCalendarDurationType.PlanningMonth.Id, out var month))
                {
                    month = CreateDurationTypeWithTimehierarchy(PlanningCalendarDurationType.PlanningMonth, timeHierarchyIdentity);
                    // Month is the default duration type for standard calendars.
                    month.IsDefault = true;
                    month.SetIsMonth();
                    durationTypeLookup.Add(PlanningCalendarDurationType.PlanningMonth.Id, month);
                }

                foreach (var element in output.Periods)
                {
                    var yearNode = AppendChild(node, this.CreateCalendarElement(element, year, timeHierarchyIdentity));

                    foreach (var quarterPeriod in element.Periods)
                    {
                        var quarterNode = AppendChild(yearNode, this.CreateCalendarElement(quarterPeriod, quarter, timeHierarchyIdentity));

                        foreach (var monthPeriod in quarterPeriod.Periods)
                        {
                            AppendChild(quarterNode, this.CreateCalendarElement(monthPeriod, month, timeHierarchyIdentity));
                        }
                    }
                }
            }
            else
            {
                // The stratum refers to the *parent* stratum (since the child is the node we actually need).
                // We need to work backwards here too -- period 1 refers to stratum 2, and vice-versa.
                Stack<Stratum> strata = new Stack<Stratum>();

                // Pushing from the top stratum down and then enumerating the Stack yields the
                // deepest stratum first. For example, for Year→Quarter→Month, the values are
                // pushed Year, Quarter, Month and enumerated Month, Quarter, Year.
                for (Stratum s = output.Stratum; s != null; s = s.ChildStratum)
                {
                    strata.Push(s);
                }

                // Now the list should be in order, with the first period using the first stratum, etc.
                // Note that this list shouldn't really be *empty*, since we just verified that we have periods above,
                // but we should handle it gracefully if we find that somehow the data is bad and we'll just only show
                // a year under the time node.

                ReportElementNode contextNode = null;

                if (includeContextTimeElements)
                {
                    contextNode = AppendChild(node, contextGroup);
                }

                // The rank increases only when a new duration type is created, so the first
                // stratum enumerated (the deepest) gets rank 1.
                int rank = 1;
                bool foundFirst = false;
                bool foundDefault = false;
                Stratum yearStratum = null;

                foreach (var stratum in strata)
                {
                    // A numeric stratum id is shifted past the built-in ids: "3" becomes
                    // FirstCustomDurationTypeId + 3. A non-numeric id is kept as it is. The lookup
                    // is still keyed by the raw stratum id.
                    var id = int.TryParse(stratum.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out int numId) ? (CalendarDurationType.FirstCustomDurationTypeId + numId).ToString(CultureInfo.InvariantCulture) : stratum.Id;

                    if (!durationTypeLookup.TryGetValue(stratum.Id, out var durationElement))
                    {
                        durationElement = new PlanningCalendarDurationType(id, stratum.Id, stratum.Name, stratum.Name, string.Format(CultureInfo.CurrentCulture, Strings.DurationTypeNameFormat, stratum.Name), string.Format(CultureInfo.CurrentCulture, Strings.DurationTypeNameFormat, stratum.Name), string.Format(CultureInfo.CurrentCulture, Strings.DurationTypeCurrentFormat, stratum.Name), string.Format(CultureInfo.CurrentCulture, Strings.DurationTypeNamePositionFormat, stratum.Name), rank++, timeHierarchyIdentity)
                        {
                            IsDefault = stratum.IsDefault
                        };

                        // Only the first Year-coded stratum is marked as a year. That check runs
                        // only when the type is created here, so a type reused from an earlier
                        // calendar leaves yearStratum null.
                        if (yearStratum == null && stratum.Code == CalendarDurationCode.Year)
                        {
                            yearStratum = stratum;
                            durationElement.SetIsYear();
                        }

                        // Every Month-coded stratum is marked as a month, unlike the year case.
                        if (stratum.Code == CalendarDurationCode.Month)
                        {
                            durationElement.SetIsMonth();
                        }

                        durationTypeLookup.Add(stratum.Id, durationElement);
                    }

                    // The first stratum enumerated gets no period-to-date context, and every later
                    // one gets one. Beginning-balance contexts start at the default stratum and
                    // continue upward, provided they are enabled.
                    if (includeContextTimeElements)
                    {
                        string ctxName = null;
                        if (foundFirst)
                        {
                            ctxName = string.Format(CultureInfo.CurrentCulture, Strings.PeriodToDateContextNameFormat, stratum.Name);
                            AppendChild(contextNode, this.ElementFactory.CreateContextElement(durationElement.Id, ctxName, durationElement.Id, false));
                        }
                        else
                        {
                            foundFirst = true;
                        }

                        if (stratum.IsDefault)
                        {
                            foundDefault = true;
                        }

                        if (foundDefault && this.includeBeginningBalanceContexts)
                        {
                            ctxName = string.Format(CultureInfo.CurrentCulture, Strings.BeginningBalanceContextNameFormat, stratum.Name);
                            AppendChild(contextNode, this.ElementFactory.CreateContextElement(durationElement.Id, ctxName, durationElement.Id, true));
                        }
                    }
                }

                // The year search runs only when no Year-coded stratum was found above, so period
                // lengths must be used to infer the year.
                AppendElements(node, output.Periods, durationTypeLookup, yearStratum == null, timeHierarchyIdentity);
            }

            return node;
        }

        /// <summary>
        /// Creates a new root group on each call, named with the base provider's RootElementName.
        /// </summary>
        private ReportElementNode GetTimeNode()
        {
            var group = new ReportElementCalendarGroup(this.ElementFactory.TypeFactory.TimeElementType.Id, PlanningCalendarElementIdentity.DefaultCalendarIdentity, this.RootElementName);
            return new ReportElementNode(group);
        }

        /// <summary>
        /// The calendar's identity is built from its name alone.
        /// </summary>
        private static ReportElementNode GetCalendarNode(string calendarName, PlanningTimeHierarchyIdentity timeHierarchyIdentity)
        {
            var group = new ReportElementTimeHierarchyGroup(new StringEntityIdentity(calendarName), PlanningCalendarElementIdentity.DefaultCalendarIdentity, timeHierarchyIdentity, calendarName);
            return new ReportElementNode(group);
        }

        /// <summary>
        /// Walks the periods depth-first and appends each period before its children. Each period's
        /// StratumId must be present in durationLookup, or the indexer throws KeyNotFoundException.
        /// </summary>
        private void AppendElements(ReportElementNode node, Collection<Period> periods, Dictionary<string, PlanningCalendarDurationType> durationLookup, bool searchForYear, PlanningTimeHierarchyIdentity timeHierarchyIdentity)
        {
            PlanningCalendarDurationType yearDuration = null;
            PlanningCalendarDurationType potentialYearDuration = null;
            int distinctCounter = 0;

            foreach (Period period in periods)
            {
                // Do we have a stratum which describes a year yet?
                // We aren't told explicitly which stratum is the year, so the first year-length stratum is taken as a guess,
                // and a second year-length period with the same stratum confirms it.
                // Quit checking once we reach a period shorter than a year.
                if (searchForYear && yearDuration == null)
                {
                    // Inclusive, so +1 day.
                    int dayCount = (int)((period.EndDate.AddDays(1) - period.StartDate).TotalDays);

                    // searchForYear is a local variable, so turning it off also stops the search
                    // for the later siblings in this loop and for their descendants.
                    if (dayCount < 365)
                    {
                        // Stop checking for a year -- it can't possibly be in there since the calendar doesn't have sufficient depth which would happen before we hit this point.
                        searchForYear = false;
                    }
                    else if (dayCount == 365 || dayCount == 366)
                    {
                        if (potentialYearDuration == null)
                        {
                            // Take the first year-length stratum as the initial guess.
                            potentialYearDuration = durationLookup[period.StratumId];
                            distinctCounter++;
                        }
                        else if (potentialYearDuration == durationLookup[period.StratumId])
                        {
                            // Two year-length periods with the same stratum mean that stratum is the year.
                            yearDuration = potentialYearDuration;

                            // Now that we know we have some years, mark the duration as being certain about being years.
                            yearDuration.SetIsYear();
                        }
                    }
                }

                var childNode = AppendChild(node, this.CreateCalendarElement(period, durationLookup[period.StratumId], timeHierarchyIdentity));
                // Children keep searching only while no candidate has been found. For example,
                // once the first year-length period sets the candidate, its children stop
                // searching, but the next year-length sibling at this level can still confirm it.
                AppendElements(childNode, period.Periods, durationLookup, searchForYear && potentialYearDuration == null, timeHierarchyIdentity);
            }
        }

        private PlanningCalendarElement CreateCalendarElement(Period element, CalendarDurationType type, PlanningTimeHierarchyIdentity timeHierarchyIdentity)
        {
            // One millisecond before EndDate becomes the element's last moment. Both its date and
            // the start date are shown as current-culture short dates in the description.
            var lastDate = element.EndDate.AddMilliseconds(-1);
            var description = string.Format(CultureInfo.CurrentCulture, Strings.CalendarElementDescriptionFormat, element.StartDate.ToShortDateString(), lastDate.ToShortDateString());

            return this.ElementFactory.CreateCalendarElement(element.Id, element.LegacyTimeId, element.Name, description, element.StartDate, lastDate, type, timeHierarchyIdentity);
        }

        /// <summary>
        /// Adds five contexts in a fixed order: month beginning balance, quarter period-to-date,
        /// quarter beginning balance, year period-to-date, and year beginning balance. There is no
        /// month period-to-date. The final true marks the beginning-balance entries.
        /// </summary>
        private void CreateStandardContextElements(ReportElementNode contextNode)
        {
            {
                var contextName = string.Format(CultureInfo.CurrentCulture, Strings.BeginningBalanceContextNameFormat, CalendarDurationType.Month.Name);
                AppendChild(contextNode, this.ElementFactory.CreateContextElement(PlanningCalendarDurationType.PlanningMonth.Id, contextName, PlanningCalendarDurationType.PlanningMonth.Id, true));
            }
            {
                var contextName = string.Format(CultureInfo.CurrentCulture, Strings.PeriodToDateContextNameFormat, CalendarDurationType.Quarter.Name);
                AppendChild(contextNode, this.ElementFactory.CreateContextElement(PlanningCalendarDurationType.PlanningQuarter.Id, contextName, PlanningCalendarDurationType.PlanningQuarter.Id, false));
            }
            {
                var contextName = string.Format(CultureInfo.CurrentCulture, Strings.BeginningBalanceContextNameFormat, CalendarDurationType.Quarter.Name);
                AppendChild(contextNode, this.ElementFactory.CreateContextElement(PlanningCalendarDurationType.PlanningQuarter.Id, contextName, PlanningCalendarDurationType.PlanningQuarter.Id, true));
            }
            {
                var contextName = string.Format(CultureInfo.CurrentCulture, Strings.PeriodToDateContextNameFormat, CalendarDurationType.Year.Name);
                AppendChild(contextNode, this.ElementFactory.CreateContextElement(PlanningCalendarDurationType.PlanningYear.Id, contextName, PlanningCalendarDurationType.PlanningYear.Id, false));
            }
            {
                var contextName = string.Format(CultureInfo.CurrentCulture, Strings.BeginningBalanceContextNameFormat, CalendarDurationType.Year.Name);
                AppendChild(contextNode, this.ElementFactory.CreateContextElement(PlanningCalendarDurationType.PlanningYear.Id, contextName, PlanningCalendarDurationType.PlanningYear.Id, true));
            }
        }

        /// <summary>
        /// Copies every field of the static standard type and adds the hierarchy identity. Later
        /// SetIsYear, SetIsMonth and IsDefault changes therefore touch only the copy.
        /// </summary>
        private static PlanningCalendarDurationType CreateDurationTypeWithTimehierarchy(PlanningCalendarDurationType durationType, PlanningTimeHierarchyIdentity timeHierarchyIdentity)
        {
            return new PlanningCalendarDurationType(
                durationType.Id,
                durationType.StratumId,
                durationType.Name,
                durationType.NamePlural,
                durationType.NameFormat,
                durationType.NameFormatPlural,
                durationType.CurrentDescription,
                durationType.NamePositionFormat,
                durationType.Rank,
                timeHierarchyIdentity);
        }
    }
}
