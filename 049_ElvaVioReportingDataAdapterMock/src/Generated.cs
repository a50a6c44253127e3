using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Linq;
using System.IO;

using ElvaVio.Connection;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Sample data adapter that creates a tree of generated report elements and a generated set of report values.
    /// </summary>
    [DataAdapter(AdapterId, "Mock Data Adapter - Generated Data")]
    public class GeneratedDataMockAdapter : DataAdapter
    {
        public const int AdapterId = 0;
        private readonly Lazy<ReportElementResult> elementResult;
        private readonly Lazy<GeneratedValueData> valueData;
        private readonly bool writeResults = false;
        public override int Id
        {
            get { return AdapterId; }
        }

        public GeneratedDataMockAdapter()
            : base()
        {
            // The element tree is built once per adapter instance and reused. The value data is
            // generated from that same tree on first request.
            this.elementResult = new Lazy<ReportElementResult>(() =>
            {
                return this.SetupElements(MockUtilities.DataInstances.First());
            });
            this.valueData = new Lazy<GeneratedValueData>(() =>
            {
                return ValueDataGenerator.PopulateData(this.elementResult.Value);
            });
        }

        public override bool ValidateCredential()
        {
            return true;
        }
        protected override bool ValidateCredentialInternal(ElvaVio.Connection.ICredential credential)
        {
            return true;
        }

        protected override ReportValueResult GetValuesInternal(DataInstance dataInstance, ReportValueRequest request, CalendarResult calendarResult,
            CancellationToken cancellationToken)
        {
            // Values are always served from the first mock instance, whatever instance is passed
            // in.
            this.SetDataInstance(MockUtilities.DataInstances.First<DataInstance>());
            // When enabled, the generated value data is written to the temp folder so the values
            // can be inspected.
            if (writeResults)
            {
                this.valueData.Value.Save(Path.Combine(Path.GetTempPath(), "GeneratedMockValueData.xml"));
            }
            return this.ProcessValueRequest(request);
        }

        protected override SetValuesResult SetValuesInternal(DataInstance dataInstance, SetValuesRequest request, CalendarResult calendarResult,
            CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }
        protected override ReportCoordinateResult GetWritableCoordinatesInternal(DataInstance dataInstance, ReportRequest request, CalendarResult calendarResult,
            CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public override Identity CreateIdentity(XElement element)
        {
            GeneralUtility.CheckNotNull(element, nameof(element));

            // Only these element names map to identities. Any other name yields null.
            switch (element.Name.LocalName)
            {
                case "mockElement": return MockReportElementIdentity.FromXml(element);
                case MockCalendarElementIdentity.XmlElementName: return MockCalendarElementIdentity.FromXml(element);
                case SimpleCalendarIdentity.XmlElementName: return SimpleCalendarIdentity.FromXml(element);
                case InstancePropertyValueIdentity.XmlElementName: return MockInstancePropertyValueIdentity.FromXml(element);
                case "group": return MockReportElementGroupIdentity.FromXml(element);
                case "instance": return DataInstanceIdentity.FromXml(element);
                case "type": return MockReportElementTypeIdentity.FromXml(element);
                default: return null;
            }
        }

        public override ConnectionInfo CreateConnectionInfo()
        {
            // The connection names this adapter, through which its report documents are loaded.
            return new ConnectionInfo(new ConnectionPropertyCollection(new[] { new ConnectionProperty(nameof(ConnectionInfo.DataAdapterId), AdapterId.ToString(CultureInfo.InvariantCulture)) }));
        }

        protected override DataInstanceResult GetDataInstancesInternal()
        {
            return MockUtilities.GetDataInstanceResult(null, true);
        }

        protected override ReportElementResult GetReportElements(DataInstance dataInstance)
        {
            return GetReportElements(dataInstance, false);
        }

        protected override async Task<ReportElementResult> GetReportElementsAsync(DataInstance dataInstance, bool forceRefresh, CancellationToken cancellationToken)
        {
            // Runs the synchronous build on a pool thread so the caller is not blocked while the
            // tree is first generated.
            return await Task.Run(() => this.GetReportElements(dataInstance, forceRefresh)).ConfigureAwait(false);
        }

        protected override ReportElementResult GetReportElements(DataInstance dataInstance, bool forceRefresh)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }
            ReportElementResult result = this.elementResult.Value;
            // The completion notification fires on every call, even though the tree is cached
            // after the first build.
            this.OnReportElementResultCompleted(dataInstance, dataInstance.Id, true, result, true);
            return result;
        }

        #region Value Generation
        private ReportValueResult ProcessValueRequest(ReportValueRequest request)
        {
            ReportValueResultBuilder builder = new ReportValueResultBuilder(request.RequestProperties);
            if (request.Axes.Any())
            {
                // Go through all criteria and generate a value for each

                HashSet<EquatableSet<long>> identitySets = new HashSet<EquatableSet<long>>();

                // The members of an axis's expansion coordinates that meet data (an amount other than
                // zero) on the other axes, as a server answers a dynamic expansion.
                var coordinateResults = request.Axes.Select(a => new AxisCoordinateResult(a.Id)).ToList();

                // Each result cell is one pick from every axis's coordinates. With axes of 3 and 4
                // coordinates, 12 combinations are visited.
                foreach (var element in request.Axes.Select(a => a.Coordinates).CartesianProduct())
                {
                    // Global defaults are appended after the axis criteria, so they fill in
                    // element types that the axes leave unset.
                    IEnumerable<ReportElementIdentity> identities = element.SelectMany(e => e.Criteria.ElementIdentities).Concat(request.GlobalDefaults);

                    // Any identity whose element type matches a filter is dropped, and the filters
                    // are appended in its place, so a filter always overrides an axis coordinate
                    // or a global default of the same type.
                    identities = identities.Except(identities.Where(i => request.Filters.Any(f => i.ElementType.Equals(f.ElementType)))).Concat(request.Filters);

                    // Combinations are deduplicated by the set of their deterministic identifiers,
                    // so the order of the identities does not matter. A combination that repeats
                    // one already seen adds no second value.
                    if (identitySets.Add(new EquatableSet<long>(identities.Select(i => i.GetDeterministicUniqueIdentifier()))))
                    {
                        var value = this.valueData.Value.GetValue(identities);

                        // Invalid combinations are still reported, but as invalid criteria rather
                        // than as an amount.
                        if (value.IsInvalid)
                        {
                            builder.AddValueForInvalidCriteria(identities);
                        }
                        else
                        {
                            builder.AddValue(new ReportValue(value.Value), identities);
                        }

                        int axis = 0;
                        foreach (var coordinate in element)
                        {
                            if (coordinate is ReportExpansionCoordinate expansion && !value.IsInvalid && value.Value != 0)
                            {
                                coordinateResults[axis].AddCoordinate(expansion.Criteria.ElementIdentities.Concat(expansion.CommonCriteria?.ElementIdentities ?? Enumerable.Empty<ReportElementIdentity>()));
                            }

                            axis++;
                        }
                    }
                }

                foreach (var coordinateResult in coordinateResults.Where(r => r.HasCoordinates))
                {
                    builder.AddCoordinateResult(coordinateResult);
                }
            }
            // Single coordinates are added directly, without the duplicate check or the
            // invalid-criteria branch used for axis combinations.
            foreach (var coordinate in request.SingleCoordinates)
            {
                builder.AddValue(new ReportValue(this.valueData.Value.GetValue(coordinate.Criteria.ElementIdentities).Value), coordinate.Criteria.ElementIdentities);
            }

            return builder.Result;
        }
        #endregion

        private ReportElementResult SetupElements(DataInstance dataInstance)
        {
            GeneratedDataElementAggregator elementAggregator = new GeneratedDataElementAggregator(this.Credential, this.ConnectionInfo, GeneratedDataAdapterSettings.DefaultSettings);
            this.SetDataInstance(dataInstance);
            ReportElementResult elementResult = elementAggregator.GetElements(dataInstance);
            if (this.writeResults)
            {
                Save(elementResult, Path.Combine(Path.GetTempPath(), "GeneratedMockElementResult.xml"));
            }
            return elementResult;
        }

        private static void Save(ReportElementResult elementResult, string filePath)
        {
            XDocument doc = new XDocument();
            // Each element tree is serialized under a single root element so the file can be
            // opened as XML.
            doc.Add(new XElement("elementResult", elementResult.ElementTrees.Select(et => et.Serialize())));
            doc.Save(filePath);
        }

        protected override CalendarResult GetCalendarsInternal(DataInstance instance)
        {
            var calendarElementNode = new GeneratedCalendarProvider(this.Credential, this.ConnectionInfo, GeneratedDataAdapterSettings.DefaultSettings).GetElementTree(instance);
            // Calendar elements are grouped by calendar identifier, and one source calendar is
            // built per group.
            var elementGroups = calendarElementNode.Select(n => n.Value)
                .OfType<ReportCalendarElement>()
                .GroupBy(e => (e.Id as CalendarElementIdentity).CalendarId);

            List<SourceCalendar> sourceCalendars = new List<SourceCalendar>();

            foreach (var grouping in elementGroups)
            {
                sourceCalendars.Add(new SourceCalendar(grouping.Key, null, null, grouping));
            }

            return new CalendarResult(sourceCalendars);
        }

        #region Adapter Methods
        public override ElvaVio.Reporting.DataAdapter.IReportSettings GetReportSettings()
        {
            return new MockReportSettings(AdapterId);
        }

        protected override void TrackTelemetryInternal(TelemetryData telemetryData)
        {
        }

        public override string GetDataSourceName()
        {
            // The generated data has no data source of its own.
            return null;
        }

        public override string GetAdapterTitle()
        {
            return "Generated Data";
        }

        public override ElvaVio.Reporting.Common.ProductFeatures SupportedFeatures =>  ProductFeatures.CustomCalendar | ProductFeatures.UniqueOutsideParentName | ProductFeatures.AliasSearchType | ProductFeatures.ContextSearchType | ProductFeatures.IndependentDataInstanceSearch | ProductFeatures.DataSourceComments | ProductFeatures.InstanceId | ProductFeatures.ReportLabels | ProductFeatures.LabelSuppression | ProductFeatures.ReportGroups;

        #endregion
    }

    public class GeneratedDataElementAggregator : ReportElementAggregator
    {
        private readonly GeneratedDataAdapterSettings settings;

        public GeneratedDataElementAggregator(ElvaVio.Connection.ICredential credential, ConnectionInfo connectionInfo, GeneratedDataAdapterSettings settings)
            : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            this.settings = settings;
        }

        protected override IEnumerable<ReportElementProvider> ElementProviders
        {
            get
            {
                return new ReportElementProvider[] { new GeneratedAccountProvider(this.Credential, this.ConnectionInfo, this.settings),
                                                     new GeneratedDimensionProvider(this.Credential, this.ConnectionInfo, this.settings),
                                                     new GeneratedCalendarProvider(this.Credential, this.ConnectionInfo, this.settings),
                                                     new GeneratedContextProvider(this.Credential, this.ConnectionInfo),
                                                     new GeneratedScenarioProvider(this.Credential, this.ConnectionInfo)};
            }
        }

        /// <summary>
        /// All providers draw names from the one seeded generator in the settings. Running them one
        /// at a time keeps the order of draws fixed, so the generated names repeat from run to run.
        /// </summary>
        protected override bool DisableParallelProviderProcessing => true;
    }

    public class GeneratedDataAdapterSettings
    {
        public int AccountRootLevelCount { get; set; }
        public int MaxChildren { get; set; }
        public int MaxChildLevels { get; set; }
        public int AccountLength { get; set; }
        public int DimensionCount { get; set; }
        public int DimensionMemberCount { get; set; }
        public int DimensionLength { get; set; }
        public int CalendarStartingYear { get; set; }
        public int CalendarYearCount { get; set; }
        public int CalendarFirstMonth { get; set; }
        public bool CalendarIncludeQuarters { get; set; }
        public decimal MaxAmount { get; private set; }
        public int MaxDecimalPlaces { get; private set; }

        public GeneratedDataAdapterSettings(decimal maxAmount, int maxDecimalPlaces)
        {
            this.MaxDecimalPlaces = maxDecimalPlaces;
            this.MaxAmount = maxAmount;

            // The generator is created on first use with a fixed seed. Each settings instance
            // therefore yields the same sequence, provided it is consumed in the same order.
            this.randomGenerator = new Lazy<RandomData>(() =>
            {
                return new RandomData(dataGeneratorSeed, this.MaxAmount, this.MaxDecimalPlaces);
            });
        }

        /// <summary>
        /// A new instance is returned on every access, so each caller gets its own generator
        /// starting from the seed.
        /// </summary>
        public static GeneratedDataAdapterSettings DefaultSettings
        {
            get
            {
                // With these defaults, fiscal years 2014 to 2016 start in July, and amounts are
                // capped at 100000 with two decimal places.
                return new GeneratedDataAdapterSettings(100000, 2) { AccountRootLevelCount = 10, MaxChildren = 5, MaxChildLevels = 2, AccountLength = 10,
                    DimensionCount = 2, DimensionMemberCount = 5, DimensionLength = 10, 
                    CalendarStartingYear = 2014, CalendarYearCount = 3, CalendarFirstMonth = 7, CalendarIncludeQuarters = true };
            }
        }

        private const int dataGeneratorSeed = 1000;
        private readonly Lazy<RandomData> randomGenerator;
        internal RandomData DataGenerator
        {
            get { return this.randomGenerator.Value; }
        }
    }

    internal sealed class GeneratedValue
    {
        public decimal Value
        {
            // An absent value reads as zero. HasValue tells an absent value apart from an actual
            // zero.
            get { return this.value ?? decimal.Zero; }
        }
        public bool HasValue
        {
            get { return this.value.HasValue; }
        }
        public bool IsInvalid { get; set; }
        public GeneratedValue(decimal? value)
        {
            this.value = value;
        }

        private readonly decimal? value;
    }

    public class GeneratedDimensionProvider : ReportElementProvider
    {
        public override int SortOrder
        {
            get
            {
                return (int)ReportElementRootType.Dimension;
            }
        }

        private readonly GeneratedDataAdapterSettings settings;
        public GeneratedDimensionProvider(ElvaVio.Connection.ICredential credential, ConnectionInfo connectionInfo, GeneratedDataAdapterSettings settings)
        : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            this.settings = settings;
        }

        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            // Each dimension gets its own element type, so its members are typed by their
            // dimension.
            ReportElementNode rootNode = new ReportElementNode(new ReportElementGroup(new MockReportElementGroupIdentity("dim"), "Dimensions"));

            int dimSeed = 100000;
            var randomGen = this.settings.DataGenerator;
            // A single counter runs across all dimensions, so member identifiers never repeat
            // between dimensions. Dimension type identifiers start at 100000 instead.
            int memberSeed = 0;
            for (int i = 0; i < settings.DimensionCount; ++i)
            {
                GeneratedMockReportElementType eltType = new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Dimension, dimSeed), 
                    "Dimension" + dimSeed.ToString(CultureInfo.InvariantCulture));
                Dimension dimension = new Dimension(new MockReportElementIdentity(dimSeed, eltType), "Dimension" + dimSeed.ToString(CultureInfo.InvariantCulture));
                var dimNode = rootNode.AppendChild(dimension);
                for (int j = 0; j < settings.DimensionMemberCount; ++j)
                {
                    var elt = new Dimension(new MockReportElementIdentity(memberSeed++, eltType), randomGen.NextString(settings.DimensionLength), false);
                    var eltNode = dimNode.AppendChild(elt);

                    // Depth starts at 0 here, so members themselves count as level 0 and children
                    // are added up to MaxChildLevels below them.
                    AddChildren(eltNode, this.settings, 0, eltType, ref memberSeed);
                }
                ++dimSeed;
            }

            return rootNode;
        }

        private static void AddChildren(ReportElementNode node, GeneratedDataAdapterSettings settings, int depth, ReportElementType type, ref int id)
        {
            ++depth;
            if (depth <= settings.MaxChildLevels)
            {
                // Identifiers are handed out sequentially in depth-first order, and the caller's
                // counter is advanced past every node created. This keeps member identifiers
                // unique within the shared counter.
                int localId = id;
                // The upper bound is exclusive, so each node gets 0 to MaxChildren children,
                // inclusive. The tree's shape therefore depends on the shared random sequence.
                int childCount = settings.DataGenerator.Next(0, settings.MaxChildren + 1);
                for (int i = 0; i < childCount; ++i)
                {
                    var elt = new Dimension(new MockReportElementIdentity(localId++, type),
                        settings.DataGenerator.NextString(settings.DimensionLength), false);

                    var eltNode = node.AppendChild(elt);

                    AddChildren(eltNode, settings, depth, type, ref localId);
                }
                id = localId;
            }
        }
    }

    public class GeneratedCalendarProvider : ReportElementProvider
    {
        /// <summary>
        /// A new identifier is created each time the process starts, so this required-type marker
        /// differs between runs.
        /// </summary>
        private static RequiredElementTypeSetInfo requiredTypeInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), "This type is required");
        /// <summary>
        /// Type identifiers 1000, 1001, 1002 and 599 set apart the calendar, scenario, context and
        /// account types.
        /// </summary>
        private static readonly GeneratedMockReportElementType calendarElementType = new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Calendar, 1000), "Custom Calendar", requiredTypeInfo);
        public override int SortOrder
        {
            get
            {
                return (int)ReportElementRootType.Calendar;
            }
        }

        public static ReportElementType CalendarElementType
        {
            get
            {
                return calendarElementType;
            }
        }

        public static EntityIdentity CalendarGroupIdentity
        {
            get
            {
                return calendarElementType.Id;
            }
        }

        private readonly GeneratedDataAdapterSettings settings;
        private const int standardYearPeriodCount = 12;

        public GeneratedCalendarProvider(ElvaVio.Connection.ICredential credential, ConnectionInfo connectionInfo, GeneratedDataAdapterSettings settings)
        : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            this.settings = settings;
        }

        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            ReportElementNode rootNode = new ReportElementNode(new ReportElementCalendarGroup(calendarElementType.Id, MockCalendarElementIdentity.CalendarIdentity, "Custom Calendar"));

            int firstMonth = settings.CalendarFirstMonth;
            // The fiscal year ends in the month before the first month. With CalendarFirstMonth 7
            // this is 6, and with 1 it wraps to 12.
            int seedMonth = firstMonth > 1 ? firstMonth - 1 : standardYearPeriodCount;
            for (int i = settings.CalendarStartingYear; i < settings.CalendarStartingYear + settings.CalendarYearCount; ++i)
            {
                // A fiscal year that starts after January ends in the next calendar year and takes
                // that year as its label. With the defaults, year 2014 runs from 2014-07-01 to
                // 2015-06-30 and is named "2015".
                int endYear = firstMonth > 1 ? i + 1 : i;
                ReportCalendarElement year = new ReportCalendarElement(new MockCalendarElementIdentity(calendarElementType, i), endYear.ToString(CultureInfo.InvariantCulture), 
                    String.Empty, new DateTime(i, firstMonth, 1), new DateTime(endYear, seedMonth, DateTime.DaysInMonth(endYear, seedMonth)), CalendarDurationType.Year);
                var yearNode = rootNode.AppendChild(year);

                if (this.settings.CalendarIncludeQuarters)
                {
                    AddQuarters(yearNode, firstMonth, i, endYear);
                }
                else
                {
                    AddMonths(yearNode, firstMonth, seedMonth, i);
                }
            }

            return rootNode;
        }

        private static void AddQuarters(ReportElementNode node, int firstMonth, int year, int endYear)
        {
            // The quarter's last month is two months after its first month. Both values step by 3
            // per quarter and are wrapped back into 1..12 below.
            int seedMonth = firstMonth + 2;
            for (int q = 1; q <= 4; ++q)
            {
                int yearSeed = year;

                if (firstMonth > standardYearPeriodCount)
                {
                    firstMonth -= standardYearPeriodCount;
                }

                // When the last month wraps, the quarter ends in the next calendar year. For
                // example, a first month of 11 gives a seed month of 13, which wraps to 1 of
                // year+1.
                if (seedMonth > standardYearPeriodCount)
                {
                    seedMonth -= standardYearPeriodCount;
                    yearSeed = year + 1;
                }
                // The start keeps the earlier year when the quarter straddles a year end, that is,
                // when its first month is greater than its wrapped last month. With start 7 the
                // results are Q1 Jul–Sep 2014, Q2 Oct–Dec 2014, Q3 Jan–Mar 2015 and Q4 Apr–Jun
                // 2015.
                int startYear = firstMonth <= seedMonth ? yearSeed : year;
                // The identifier is the digits of the year followed by the quarter number. Year
                // 2014, Q1 gives 20141. Because `year` is advanced below, Q3 and Q4 of that
                // example get 20153 and 20154.
                int calendarId = Convert.ToInt32(year.ToString(CultureInfo.InvariantCulture) + q.ToString(CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture);
                ReportCalendarElement quarter = new ReportCalendarElement(new MockCalendarElementIdentity(calendarElementType, calendarId),
                    "Q" + q.ToString(CultureInfo.InvariantCulture) + " " + endYear.ToString(CultureInfo.InvariantCulture), String.Empty, new DateTime(startYear, firstMonth, 1), new DateTime(yearSeed, seedMonth,
                    DateTime.DaysInMonth(yearSeed, seedMonth)), CalendarDurationType.Quarter);
                var quarterNode = node.AppendChild(quarter);

                AddMonths(quarterNode, firstMonth, seedMonth, startYear);

                firstMonth += 3;
                seedMonth += 3;

                // Carries the calendar year forward once a quarter has crossed into the next year,
                // so later quarters start from it.
                year = yearSeed;
            }
        }

        private static void AddMonths(ReportElementNode node, int firstMonth, int lastMonth, int startingYear)
        {
            // A range that crosses December is unwrapped, so the count stays positive. For
            // example, 11..1 becomes 11..13, which is 3 months.
            if (lastMonth < firstMonth)
            {
                lastMonth += standardYearPeriodCount;
            }
            int monthCount = (lastMonth - firstMonth) + 1;
            for (int i = 0; i < monthCount; ++i)
            {
                int month = firstMonth + i;
                int year = startingYear;
                if (month > standardYearPeriodCount)
                {
                    month -= standardYearPeriodCount;
                    year += 1;
                }
                // The month identifier is yyyyMM, for example 201407. The zero-padded month keeps
                // these identifiers distinct from the quarter identifiers.
                int calendarId = Convert.ToInt32(year.ToString(CultureInfo.InvariantCulture) + month.ToString("D2", CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture);
                // The name uses the current culture's month names, but the identifier and dates do
                // not, so only the display text varies by culture.
                ReportCalendarElement monthElt = new ReportCalendarElement(new MockCalendarElementIdentity(calendarElementType, calendarId),
                    CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[month - 1] + " " + year.ToString(CultureInfo.InvariantCulture), 
                    String.Empty, new DateTime(year, month, 1), new DateTime(year, month, DateTime.DaysInMonth(year, month)), CalendarDurationType.Month);
                var monthNode = node.AppendChild(monthElt);
            }
        }
    }

    public class GeneratedContextProvider : ReportElementProvider
    {
        private static readonly GeneratedMockReportElementType contextElementType = new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Context, 1002), "Context");
        public override int SortOrder
        {
            get
            {
                return (int)ReportElementRootType.Context;
            }
        }

        public static EntityIdentity ContextGroupIdentity
        {
            get
            {
                return contextElementType.Id;
            }
        }

        public GeneratedContextProvider(ElvaVio.Connection.ICredential credential, ConnectionInfo connectionInfo)
            : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }
        }

        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            ReportElementNode rootNode = new ReportElementNode(new ReportElementTypeGroup(contextElementType.Id, "Contexts"));

            // Context and scenario members are fixed. Their identifiers 1 and 2 are distinct only
            // within their own element type.
            rootNode.AppendChild(new Context(new MockReportElementIdentity(1, contextElementType), "QTD"));
            rootNode.AppendChild(new Context(new MockReportElementIdentity(2, contextElementType), "YTD"));

            return rootNode;
        }
    }

    public class GeneratedScenarioProvider : ReportElementProvider
    {
        private static readonly GeneratedMockReportElementType scenarioElementType = new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Scenario, 1001), "Scenario");
        public override int SortOrder
        {
            get
            {
                return (int)ReportElementRootType.Scenario;
            }
        }
        public static EntityIdentity ScenarioGroupIdentity
        {
            get
            {
                return scenarioElementType.Id;
            }
        }

        public static ReportElementType ScenarioElementType
        {
            get
            {
                return scenarioElementType;
            }
        }

        public GeneratedScenarioProvider(ElvaVio.Connection.ICredential credential, ConnectionInfo connectionInfo)
            : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }
        }

        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            ReportElementNode rootNode = new ReportElementNode(new ReportElementTypeGroup(scenarioElementType.Id, "Scenarios"));

            rootNode.AppendChild(new Scenario(new MockReportElementIdentity(1, scenarioElementType), "Actual"));
            rootNode.AppendChild(new Scenario(new MockReportElementIdentity(2, scenarioElementType), "Budget"));
            return rootNode;
        }
    }

#if GENERATED_ACCOUNT_PROVIDER_FIXED_TREE // An older copy; GeneratedAccountProvider.cs is the one built.
    public class GeneratedAccountProvider : ReportElementProvider
    {
        public override int SortOrder
        {
            get
            {
                return (int)ReportElementRootType.Account;
            }
        }

        private readonly GeneratedDataAdapterSettings settings;

        public GeneratedAccountProvider(ElvaVio.Connection.ICredential credential, ConnectionInfo connectionInfo, GeneratedDataAdapterSettings settings)
            : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            this.settings = settings;
        }

        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            ReportElementNode rootNode = new ReportElementNode(new ReportElementTypeGroup(accountElementType.Id, "Accounts"));

            List<Account> accounts = GenerateAccountTree(settings, accountElementType);
            rootNode.AppendChildren(accounts);

            return rootNode;
        }

        private static List<Account> GenerateAccountTree(GeneratedDataAdapterSettings settings, ReportElementType accountElementType)
        {
            List<Account> accounts = new List<Account>();
            for (int i = 0; i < settings.AccountRootLevelCount; ++i)
            {
                Account account = new Account(new MockReportElementIdentity(i, accountElementType), settings.DataGenerator.NextString(settings.AccountLength), false);
                accounts.Add(account);

                // Root accounts are level 0, and their children are added up to MaxChildLevels
                // deep.
                AddChildren(account, settings, 0, accountElementType);
            }
            return accounts;
        }

        private static void AddChildren(Account account, GeneratedDataAdapterSettings settings, int depth, ReportElementType type)
        {
            ++depth;
            if (depth <= settings.MaxChildLevels)
            {
                // Every account below the maximum depth gets exactly MaxChildren children. With
                // the defaults this gives 10 + 50 + 250 = 310 accounts.
                for (int i = 0; i < settings.MaxChildren; ++i)
                {
                    Account child = new Account(new MockReportElementIdentity(account.Association + i, type),
                        settings.DataGenerator.NextString(settings.AccountLength), false);

                    account.AppendChild(child);

                    AddChildren(child, settings, depth, type);
                }
            }
        }

        private static readonly GeneratedMockReportElementType accountElementType = new GeneratedMockReportElementType(new MockReportElementTypeIdentity(EntityType.Account, 599), "Accounts");
    }
#endif
}
