using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Generates the values of the generated mock data: one amount for each account, month and
    /// scenario.
    /// </summary>
    /// <remarks>
    /// Accounts without children get a random amount; an account with children holds the sum of
    /// its children, so the accounts roll up. Periods above the months are summed from their
    /// months when values are read (<see cref="GeneratedValueData.GetValue"/>).
    /// </remarks>
    internal static class ValueDataGenerator
    {
        /// <summary>
        /// Generates the values for the elements of a generated element result.
        /// </summary>
        /// <param name="elementResult">The generated elements.</param>
        /// <returns>The value data.</returns>
        public static GeneratedValueData PopulateData(ReportElementResult elementResult)
        {
            if (elementResult == null)
            {
                throw new ArgumentNullException(nameof(elementResult));
            }

            var nodes = elementResult.ElementTrees.SelectMany(t => t).ToList();
            var accountRoots = nodes
                .Where(n => IsOfType(n, GeneratedAccountProvider.AccountElementType) && !IsOfType(n.Parent, GeneratedAccountProvider.AccountElementType))
                .ToList();
            var months = nodes
                .Where(n => !n.HasChildren && n.Value is ReportCalendarElement && IsOfType(n, GeneratedCalendarProvider.CalendarElementType))
                .Select(n => (ReportElementIdentity)n.Value.Id)
                .ToList();
            var scenarios = nodes
                .Where(n => IsOfType(n, GeneratedScenarioProvider.ScenarioElementType))
                .Select(n => (ReportElementIdentity)n.Value.Id)
                .ToList();

            var data = new GeneratedValueData(elementResult);
            var generator = GeneratedDataAdapterSettings.DefaultSettings.DataGenerator;

            foreach (var month in months)
            {
                foreach (var scenario in scenarios)
                {
                    foreach (var accountRoot in accountRoots)
                    {
                        AddAccountValues(data, generator, accountRoot, month, scenario);
                    }
                }
            }

            return data;
        }

        private static decimal AddAccountValues(GeneratedValueData data, RandomData generator, ReportElementNode account, ReportElementIdentity month, ReportElementIdentity scenario)
        {
            decimal amount = account.HasChildren
                ? account.Children.Sum(c => AddAccountValues(data, generator, c, month, scenario))
                : generator.NextAmount();

            var criteria = new ReportElementCriteria(new[] { (ReportElementIdentity)account.Value.Id, month, scenario });
            data.Add(criteria, new GeneratedValue(amount));

            return amount;
        }

        private static bool IsOfType(ReportElementNode node, ReportElementType elementType)
        {
            return (node?.Value.Id as ReportElementIdentity)?.ElementType.Equals(elementType) == true;
        }
    }
}
