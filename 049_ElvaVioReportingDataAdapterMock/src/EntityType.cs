/*
 * Lists the kinds of entity the mock adapter works with; Unknown comes first, so it is the default
 * value.
 */
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public enum EntityType
    {
        Unknown,
        Account,
        Level,
        Dimension,
        Calendar,
        Context,
        Scenario,
        Currency
    }
}
