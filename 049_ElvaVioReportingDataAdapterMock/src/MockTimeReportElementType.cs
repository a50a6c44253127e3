/*
 * Report element type that passes its identity's EntityType name to the base, or null when the
 * identity is null, and never allows grouping.
 */
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class MockTimeReportElementType : MockReportElementType
    {
        public MockTimeReportElementType(MockReportElementTypeIdentity identity)
            : base(identity, identity?.EntityType.ToString())
        {
        }

        public override bool CanGroup => false;
    }
}
