using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Reporting.Common;
using Xunit;
using static ElvaVio.Reporting.DataAdapter.Mock.Tests.GeneratedDataMockAdapterTests;

namespace ElvaVio.Reporting.DataAdapter.Mock.Tests
{
    /// <summary>
    /// What the add-in takes from the mock at log-in: the features that show its ribbon controls,
    /// and the calendar its date lookups use.
    /// </summary>
    public class MockFeaturesAndCalendarTests
    {
        private const ProductFeatures RibbonFeatures = ProductFeatures.SetValues | ProductFeatures.ReportLabels
            | ProductFeatures.LabelSuppression | ProductFeatures.ReportGroups | ProductFeatures.ReportActions;

        [Fact]
        public async Task TheMockDeclaresTheRibbonFeaturesItsCodeServes()
        {
            var adapter = await LoadAdapterAsync();
            var instance = (await adapter.GetDataInstancesAsync()).GetDefaultInstance();
            var account = GetTree(await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None), "Accounts").Children.First();

            // As the add-in reads them at log-in (DataAdapterManager.GetSupportedFeatures).
            ProductFeatures features = new DataAdapterDefinitionProvider(new CompositionDataAdapterLoader()).GetSupportedFeatures(adapter.Id);

            // Its element types give labels (Labels, Label Suppression) and its trees sibling
            // elements (Report Groups); it writes no values and offers no cell action.
            Assert.NotEmpty(Id(account).ElementType.SupportedLabels);
            Assert.Empty(adapter.GetSupportedCoordinateActions());
            Assert.Equal(ProductFeatures.ReportLabels | ProductFeatures.LabelSuppression | ProductFeatures.ReportGroups, features & RibbonFeatures);
        }

        [Fact]
        public async Task TheCalendarFindsTheReportsColumnsByDate()
        {
            var adapter = await LoadAdapterAsync();
            var instance = (await adapter.GetDataInstancesAsync()).GetDefaultInstance();
            var year = GetTree(await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None), "Custom Calendar").Children.First();
            var calendars = await adapter.GetCalendarsAsync(instance);
            var calendarId = calendars.Calendars.Single().Id;

            // The fiscal year from July: July 2014 lies in 2015 and its first quarter.
            var date = new DateTime(2014, 7, 15);
            Assert.Equal(Id(year), calendars.GetElement(calendarId, CalendarDurationType.Year, date).Id);
            Assert.Equal(Id(year.Children.First()), calendars.GetElement(calendarId, CalendarDurationType.Quarter, date).Id);
            Assert.Equal("Q1 2015", calendars.GetElement(calendarId, CalendarDurationType.Quarter, date).Name);
        }

        [Fact]
        public async Task ATimeOfDayOnAQuartersLastDayLiesInThatQuarter()
        {
            var adapter = await LoadAdapterAsync();
            var instance = (await adapter.GetDataInstancesAsync()).GetDefaultInstance();
            var year = GetTree(await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None), "Custom Calendar").Children.First();
            var calendars = await adapter.GetCalendarsAsync(instance);

            // 30 September 2014, in the afternoon: the last day of Q1 2015.
            var date = new DateTime(2014, 9, 30, 15, 0, 0);
            Assert.Equal(Id(year.Children.First()), calendars.GetElement(calendars.Calendars.Single().Id, CalendarDurationType.Quarter, date)?.Id);
        }
    }
}
