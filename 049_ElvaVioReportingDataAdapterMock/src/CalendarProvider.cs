using System;
using System.Globalization;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// A calendar provider.
    /// </summary>
    public class CalendarProvider : ReportElementProvider
    {
        /// <summary>
        /// Time dimension element type identifier.
        /// </summary>
        public static readonly MockReportElementTypeIdentity CalendarTypeIdentity =
            new MockReportElementTypeIdentity(EntityType.Calendar);

        /// <summary>
        /// Type identities 1 and 2 tag the default and alternate time hierarchy groups in the
        /// multi-hierarchy trees.
        /// </summary>
        private static readonly MockReportElementTypeIdentity calendarTypeIdentity1 =
         new MockReportElementTypeIdentity(EntityType.Calendar, 1);
        private static readonly MockReportElementTypeIdentity calendarTypeIdentity2 =
         new MockReportElementTypeIdentity(EntityType.Calendar, 2);
        private static readonly MockReportElementTypeIdentity contextTypeIdentity =
            new MockReportElementTypeIdentity(EntityType.Context);

        /// <summary>
        /// A single shared biennial duration type, bound to hierarchy 1 as the default. Its rank
        /// 110 sits above the year, quarter, month and day types.
        /// </summary>
        private static readonly CalendarDurationType biennialDuration = new CalendarDurationType("10", new MockTimeHierarchyIdentity(1, true),
            "Biennial", "Biennials", "{0} Biennial", "{0} Biennials", "Current Biennial", "Biennial {0}", 110);

        private static readonly MockReportElementType calendarType = new MockReportElementType(CalendarTypeIdentity);

        /// <summary>
        /// QTD context element.
        /// </summary>
        public static readonly Context QtdContext = new Context(
            new MockReportElementIdentity(1, new MockReportElementType(contextTypeIdentity)), "QTD");

        /// <summary>
        /// YTD context element.
        /// </summary>
        public static readonly Context YtdContext = new Context(
            new MockReportElementIdentity(2, new MockReportElementType(contextTypeIdentity)), "YTD");

        /// <summary>
        /// Calendar element type.
        /// </summary>
        public static MockReportElementType CalendarType
        {
            get { return calendarType; }
        }

        /// <summary>
        /// Gets the display sort order for this provider.
        /// </summary>
        public override int SortOrder { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarProvider"/> class.
        /// </summary>
        /// <param name="credential">API access credential.</param>
        /// <param name="connectionInfo">Server connection information.</param>
        public CalendarProvider(ICredential credential, ConnectionInfo connectionInfo)
            : this(credential, connectionInfo, int.MaxValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarProvider"/> class.
        /// </summary>
        /// <param name="credential">API access credential.</param>
        /// <param name="connectionInfo">Server connection information.</param>
        /// <param name="sortOrder">Display sort order for this provider.</param>
        public CalendarProvider(ICredential credential, ConnectionInfo connectionInfo, int sortOrder)
            : base(credential, connectionInfo)
        {
            SortOrder = sortOrder;
        }

        /// <summary>
        /// Gets the element tree for the dimension.
        /// </summary>
        /// <param name="dataInstance">Instance.</param>
        /// <returns>Element tree.</returns>
        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            // The data instance name selects the tree shape and is compared case-insensitively.
            // Any unrecognized name falls back to the single hierarchy.
            if (dataInstance.Name.Equals("MultipleTimeHierarchies", StringComparison.OrdinalIgnoreCase))
            {
                return GetMultipleTimeHierarchies();
            }

            if (dataInstance.Name.Equals("MultipleTimeHierarchiesMoreCalendars", StringComparison.OrdinalIgnoreCase))
            {
                return GetMultipleTimeHierarchiesWithMoreCalendars();
            }

            return GetSingleTimeHierarchy();
        }

        /// <summary>
        /// Gets the tree of reportElements for tests with multiple time hierarchies.
        /// Calendar_4 : Context_11 : Context_12
        /// Calendar_2 : Biennial_10 : Years_3 : Quarters_2 : Months_1 : Days_0
        /// </summary>
        /// <returns>The reportElements.</returns>
        private static ReportElementNode GetMultipleTimeHierarchies()
        {
            var defaultTimeHirerchy = new MockTimeHierarchyIdentity(1, true);
            var altTimeHirerchy = new MockTimeHierarchyIdentity(2, false);
            var rootNode = new ReportElementNode(
                new ReportElementCalendarGroup(
                    new MockReportElementGroupIdentity("Time"), MockCalendarElementIdentity.CalendarIdentity, "Time"));


            var defaultTimeHierarchyNode = new ReportElementNode(new ReportElementTimeHierarchyGroup(calendarTypeIdentity1, MockCalendarElementIdentity.CalendarIdentity, defaultTimeHirerchy, "DefaultTimeHierarchy"));
            rootNode.AppendChild(defaultTimeHierarchyNode);

            var altTimeHierarchyNode = new ReportElementNode(new ReportElementTimeHierarchyGroup(calendarTypeIdentity2, MockCalendarElementIdentity.CalendarIdentity, altTimeHirerchy, "AlternateTimeHierarchy"));
            rootNode.AppendChild(altTimeHierarchyNode);

            // Start years step by two from 2005 while below 2016. That gives six biennials,
            // 2005-2006 through 2015-2016, each expanded into two full years.
            for (var biennialStartYear = 2005; biennialStartYear < 2016; biennialStartYear += 2)
            {
                // This overload gives the biennial no hierarchy identity even though its years
                // carry the default one.
                var biennialYearNode = defaultTimeHierarchyNode.AppendChild(new ReportElementNode(CreateBiennial(biennialStartYear, biennialStartYear + 1)));
                AppendYears(biennialYearNode, biennialStartYear, biennialStartYear + 1, defaultTimeHirerchy);
            }

            var contextGroupNode = new ReportElementNode(new ReportElementTypeGroup(contextTypeIdentity, "Context"));
            defaultTimeHierarchyNode.AppendChild(contextGroupNode);
            // AppendChild returns the new child node, so Parent goes back to the context group and
            // YTD is appended as QTD's sibling.
            contextGroupNode.AppendChild(QtdContext).Parent.AppendChild(YtdContext);

            return rootNode;
        }


        /// <summary>
        /// Gets the tree of reportElements for tests with max levels in DefaultTimehierarchy of calendar
        /// Calendar_1 : Context_11 : Context_12
        /// Calendar_1 : Biennial_10 : Years_3 : Quarters_2 : Months_1 : Days_0
        /// </summary>
        /// <returns>The reportElements.</returns>
        private static ReportElementNode GetSingleTimeHierarchy()
        {
            // The root here is a plain group, and contexts hang off it directly rather than under
            // a time hierarchy node.
            var rootNode = new ReportElementNode(new ReportElementGroup(new MockReportElementGroupIdentity("Time"), "Time")); //Node for group

            var calendarNode =
                new ReportElementNode(new ReportElementCalendarGroup(CalendarTypeIdentity, MockCalendarElementIdentity.CalendarIdentity, "Calendar"));
            rootNode.AppendChild(calendarNode);

            for (var biennialStartYear = 2005; biennialStartYear < 2016; biennialStartYear += 2)
            {
                var biennialYearNode = calendarNode.AppendChild(new ReportElementNode(CreateBiennial(biennialStartYear, biennialStartYear + 1)));
                // Passing null builds every year, quarter, month and day without a time hierarchy
                // identity.
                AppendYears(biennialYearNode, biennialStartYear, biennialStartYear + 1, null);
            }

            var contextGroupNode = new ReportElementNode(new ReportElementTypeGroup(contextTypeIdentity, "Context"));
            rootNode.AppendChild(contextGroupNode);
            contextGroupNode.AppendChild(QtdContext).Parent.AppendChild(YtdContext);

            return rootNode;
        }

        /// <summary>
        /// Gets the tree of reportElements for tests with multiple time hierarchies.
        /// Calendar_4 : Context_11 : Context_12
        /// Calendar_2 : Biennial_10 : Years_3 : Quarters_2 : Months_1 : Days_0
        /// Calendar_4 : Context_11 : Context_12
        /// Calendar_3 : AlternateBiennial_10 : Years_3 : Quarters_2 : Months_1 : Days_0
        /// </summary>
        /// <returns>The reportElements.</returns>
        private static ReportElementNode GetMultipleTimeHierarchiesWithMoreCalendars()
        {
            var defaultTimeHirerchy = new MockTimeHierarchyIdentity(1, true);
            var altTimeHirerchy = new MockTimeHierarchyIdentity(2, false);
            var rootNode = new ReportElementNode(
                new ReportElementCalendarGroup(
                    new MockReportElementGroupIdentity("Time"), MockCalendarElementIdentity.CalendarIdentity, "Time"));


            var defaultTimeHierarchyNode = new ReportElementNode(new ReportElementTimeHierarchyGroup(calendarTypeIdentity1, MockCalendarElementIdentity.CalendarIdentity, defaultTimeHirerchy, "DefaultTimeHierarchy"));
            rootNode.AppendChild(defaultTimeHierarchyNode);

            var altTimeHierarchyNode = new ReportElementNode(new ReportElementTimeHierarchyGroup(calendarTypeIdentity2, MockCalendarElementIdentity.CalendarIdentity, altTimeHirerchy, "AlternateTimeHierarchy"));
            rootNode.AppendChild(altTimeHierarchyNode);

            for (var biennialStartYear = 2005; biennialStartYear < 2016; biennialStartYear += 2)
            {
                var biennialYearNode = defaultTimeHierarchyNode.AppendChild(new ReportElementNode(CreateBiennial(biennialStartYear, biennialStartYear + 1,
                    defaultTimeHirerchy)));
                AppendYears(biennialYearNode, biennialStartYear, biennialStartYear + 1, defaultTimeHirerchy);
            }

            var contextGroupNode = new ReportElementNode(new ReportElementTypeGroup(contextTypeIdentity, "Context"));
            defaultTimeHierarchyNode.AppendChild(contextGroupNode);

            // The alternate hierarchy gets only one biennial, 2015-2016, because the loop runs
            // exactly once.
            for (var biennialStartYear = 2015; biennialStartYear < 2016; biennialStartYear += 2)
            {
                // The element identifiers match those under the default hierarchy. The two trees
                // differ only by hierarchy identity.
                var biennialYearNode = altTimeHierarchyNode.AppendChild(new ReportElementNode(CreateBiennial(biennialStartYear, biennialStartYear + 1,
                    altTimeHirerchy)));
                AppendYears(biennialYearNode, biennialStartYear, biennialStartYear + 1, altTimeHirerchy);
            }

            // Contexts are appended after both hierarchies are filled but still sit under the
            // default hierarchy's context group.
            contextGroupNode.AppendChild(QtdContext).Parent.AppendChild(YtdContext);
            return rootNode;
        }

        /// <summary>
        /// Gets calendar identitier based on year
        /// </summary>
        /// <param name="year">year of the element</param>
        /// <returns>calendar identifier</returns>
        public static int GetYearId(int year)
        {
            // A year's identifier is the year itself, for example 2010.
            return year;
        }

        /// <summary>
        /// Gets calendar identitier based on year and quarter
        /// </summary>
        /// <param name="year">year in the element</param>
        /// <param name="quarter">quarter ranking in the year</param>
        /// <returns>calendar identifier</returns>
        public static int GetQuarterId(int year, int quarter)
        {
            // The identifier concatenates the year and the single-digit quarter, so Q3 2010
            // becomes 20103. Quarters must stay below 10 for identifiers to stay distinct from
            // month identifiers.
            return Convert.ToInt32(year.ToString(CultureInfo.InvariantCulture) + quarter.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets calendar identitier based on year and month
        /// </summary>
        /// <param name="year">year in the element</param>
        /// <param name="month">month ranking in the year</param>
        /// <returns>calendar identifier</returns>
        public static int GetMonthId(int year, int month)
        {
            // The month is padded to two digits, so March 2010 becomes 201003 and October becomes
            // 201010. This keeps month identifiers the same length and ordered.
            return Convert.ToInt32(year.ToString(CultureInfo.InvariantCulture) + month.ToString("D2", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the node for a month
        /// </summary>
        /// <param name="month">ranking of the month in the year</param>
        /// <param name="year">year of the element</param>
        /// <param name="timeHierarchyIdentity">time hierarchy identity</param>
        /// <returns>month obj</returns>
        private static MockCalendarElement CreateMonth(int month, int year, TimeHierarchyIdentity timeHierarchyIdentity)
        {
            // Month names come from the current culture, so display names vary by machine locale.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var monthType = CreateDurationTypeWithTimehierarchy(CalendarDurationType.Month, timeHierarchyIdentity);
            monthType.SetIsMonth();
            if (timeHierarchyIdentity == null)
            {
                return new MockCalendarElement(
                  new MockCalendarElementIdentity(CalendarType, GetMonthId(year, month)),
                  culture.DateTimeFormat.MonthNames[month - 1] + " " + year.ToString(CultureInfo.CurrentCulture),
                  null,
                  new DateTime(year, month, 1),
                  new DateTime(year, month, DateTime.DaysInMonth(year, month)),
                  monthType);
            }

            return new MockCalendarElement(
          new MockCalendarElementIdentity(CalendarType, GetMonthId(year, month)),
          timeHierarchyIdentity,
          culture.DateTimeFormat.MonthNames[month - 1] + " " + year.ToString(CultureInfo.CurrentCulture),
          null,
          new DateTime(year, month, 1),
          new DateTime(year, month, DateTime.DaysInMonth(year, month)),
          monthType);
        }

        /// <summary>
        /// Gets the node for a quarter
        /// </summary>
        /// <param name="quarterNumber">quarter ranking in the year</param>
        /// <param name="startMonth">start month of the quarter</param>
        /// <param name="endMonth">end month of the quarter</param>
        /// <param name="year">year of the element</param>
        /// <param name="timeHierarchyIdentity">time hierarchy identity</param>
        /// <returns>quarter obj</returns>
        private static MockCalendarElement CreateQuarter(int quarterNumber, int startMonth, int endMonth, int year, TimeHierarchyIdentity timeHierarchyIdentity)
        {
            var culture = CultureInfo.CurrentCulture;
            var quarterType = CreateDurationTypeWithTimehierarchy(CalendarDurationType.Quarter, timeHierarchyIdentity);
            // Null means no hierarchy, and the overload without an identity is used.
            if (timeHierarchyIdentity == null)
            {
                return new MockCalendarElement(
                        new MockCalendarElementIdentity(CalendarType, GetQuarterId(year, quarterNumber)),
                        "Q" + quarterNumber.ToString(culture) + " " + year.ToString(culture),
                        null,
                        new DateTime(year, startMonth, 1),
                        new DateTime(year, endMonth, DateTime.DaysInMonth(year, endMonth)),
                        quarterType);
            }

            return new MockCalendarElement(
                            new MockCalendarElementIdentity(CalendarType, GetQuarterId(year, quarterNumber)),
            timeHierarchyIdentity,
                            "Q" + quarterNumber.ToString(culture) + " " + year.ToString(culture),
                            null,
                            new DateTime(year, startMonth, 1),
                            new DateTime(year, endMonth, DateTime.DaysInMonth(year, endMonth)),
                            quarterType);
        }

        /// <summary>
        /// Gets the node for year 
        /// </summary>
        /// <param name="year">year of the element</param>
        /// <param name="timeHierarchyIdentity">time hierarchy identity</param>
        /// <returns>year calendar element obj</returns>
        private static MockCalendarElement CreateYear(int year, TimeHierarchyIdentity timeHierarchyIdentity)
        {
            var culture = CultureInfo.CurrentCulture;
            var yearType = CreateDurationTypeWithTimehierarchy(CalendarDurationType.Year, timeHierarchyIdentity);
            yearType.SetIsYear();
            if (timeHierarchyIdentity == null)
            {
                return new MockCalendarElement(
                       new MockCalendarElementIdentity(CalendarType, GetYearId(year)),
                       year.ToString(culture),
                       null,
                       new DateTime(year, 1, 1),
                       new DateTime(year, 12, 31),
                       yearType);
            }

            return new MockCalendarElement(
                               new MockCalendarElementIdentity(CalendarType, GetYearId(year)),
                       timeHierarchyIdentity,
                               year.ToString(culture),
                               null,
                               new DateTime(year, 1, 1),
                               new DateTime(year, 12, 31),
                               yearType);
        }

        /// <summary>
        /// Gets the node for two year interval
        /// </summary>
        /// <param name="startYear">start year of the period</param>
        /// <param name="endYear">end year of the period</param>
        /// <returns>biennial element obj</returns>
        private static MockCalendarElement CreateBiennial(int startYear, int endYear)
        {
            // The identifier joins the two four-digit years, for example 2005 and 2006 give
            // 20052006. This still fits in an int for years up to 2147.
            var identifier = Convert.ToInt32(startYear.ToString(CultureInfo.InvariantCulture) + endYear.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return new MockCalendarElement(
                new MockCalendarElementIdentity(CalendarType, identifier),
                $"{startYear.ToString(CultureInfo.CurrentCulture)} to {endYear.ToString(CultureInfo.CurrentCulture)}",
                null,
                new DateTime(startYear, 1, 1),
                new DateTime(endYear, 12, 31),
                biennialDuration);
        }
        /// <summary>
        /// Gets the node for two year interval
        /// </summary>
        /// <param name="startYear">start year of the period</param>
        /// <param name="endYear">end year of the period</param>
        /// <param name="timeHierarchyIdentity">time hierarchy identity</param>
        /// <returns>biennial element obj</returns>
        private static MockCalendarElement CreateBiennial(int startYear, int endYear, TimeHierarchyIdentity timeHierarchyIdentity)
        {
            var identifier = Convert.ToInt32(startYear.ToString(CultureInfo.InvariantCulture) + endYear.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return new MockCalendarElement(
                new MockCalendarElementIdentity(CalendarType, identifier),
                timeHierarchyIdentity,
                $"{startYear.ToString(CultureInfo.CurrentCulture)} to {endYear.ToString(CultureInfo.CurrentCulture)}",
                null,
                new DateTime(startYear, 1, 1),
                new DateTime(endYear, 12, 31),
                biennialDuration);
        }

        /// <summary>
        /// Append month to the quarter ordering
        /// </summary>
        /// <param name="quarterNode">the element node in the tree of the super-parent</param>
        /// <param name="year">year of the element</param>
        /// <param name="month">month of the element</param>
        /// <param name="timeHierarchyIdentity">time hierarchy identity</param>
        private static void AppendMonth(ReportElementNode quarterNode, int year, int month, TimeHierarchyIdentity timeHierarchyIdentity)
        {
            var monthNode = quarterNode.AppendChild(CreateMonth(month, year, timeHierarchyIdentity));
            AppendDays(monthNode, year, month, timeHierarchyIdentity);
        }

        /// <summary>
        /// Append day to the monthly ordering
        /// </summary>
        /// <param name="monthNode">monthly node in the tree of the element parent</param>
        /// <param name="year">year of the element</param>
        /// <param name="month">month of the element</param>
        /// <param name="timeHierarchyIdentity">time hierarchy identity</param>
        private static void AppendDays(ReportElementNode monthNode, int year, int month, TimeHierarchyIdentity timeHierarchyIdentity)
        {
            var dayType = CreateDurationTypeWithTimehierarchy(CalendarDurationType.Day, timeHierarchyIdentity);
            // The upper bound is re-evaluated each pass but is fixed for a given year and month.
            // February yields 29 days in leap years.
            for (int day = 1; day <= DateTime.DaysInMonth(year, month); day++)
            {
                // The day number is appended without padding. So 1 May 2010 and 11 May 2010 give
                // 2010051 and 20100511, and days 1 through 9 produce shorter identifiers.
                int identifier = Convert.ToInt32(GetMonthId(year, month).ToString(CultureInfo.InvariantCulture) + day.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                var date = new DateTime(year, month, day);
                if (timeHierarchyIdentity == null)
                {
                    monthNode.AppendChild(new MockCalendarElement(
                        new MockCalendarElementIdentity(CalendarType, identifier),
                        date.ToShortDateString(),
                        null,
                        date,
                        date,
                        dayType));
                }
                else
                {
                    monthNode.AppendChild(new MockCalendarElement(
                        new MockCalendarElementIdentity(CalendarType, identifier),
                               timeHierarchyIdentity,
                        date.ToShortDateString(),
                        null,
                        date,
                        date,
                        dayType));
                }
            }
        }

        /// <summary>
        /// Append year range to the parent node
        /// </summary>
        /// <param name="parentNode">parent node in the tree of the element</param>
        /// <param name="startYear">start year of he range</param>
        /// <param name="endYear">end year of the range</param>
        /// <param name="timeHierarchyIdentity">time hierarchy identity</param>
        private static void AppendYears(ReportElementNode parentNode, int startYear, int endYear, TimeHierarchyIdentity timeHierarchyIdentity = null)
        {
            // Both ends of the range are inclusive, so a biennial from 2005 to 2006 gets two year
            // nodes.
            for (var year = startYear; year <= endYear; year++)
            {
                var yearCalendarEle = parentNode.AppendChild(CreateYear(year, timeHierarchyIdentity));
                var q = 1;
                // The starting month steps 1, 4, 7, 10 while the quarter counter runs 1 to 4. Each
                // quarter covers its starting month and the two months after it.
                for (var startingMonth = 1; q <= 4; startingMonth += 3)
                {
                    var qNode = yearCalendarEle.AppendChild(CreateQuarter(q, startingMonth, startingMonth + 2, year, timeHierarchyIdentity));
                    for (var m = startingMonth; m <= startingMonth + 2; m++)
                    {
                        AppendMonth(qNode, year, m, timeHierarchyIdentity);
                    }

                    q++;
                }
            }
        }

        /// <summary>
        /// Copies a built-in duration type under the given hierarchy identity, which may be null. A
        /// fresh instance is made on every call.
        /// </summary>
        private static MockCalendarDurationType CreateDurationTypeWithTimehierarchy(CalendarDurationType durationType, TimeHierarchyIdentity timeHierarchyIdentity)
        {
            return new MockCalendarDurationType(durationType.Id, timeHierarchyIdentity, durationType.Name, durationType.NamePlural,
                 durationType.NameFormat, durationType.NameFormatPlural, durationType.CurrentDescription, durationType.NamePositionFormat, durationType.Rank);
        }
    }
}
