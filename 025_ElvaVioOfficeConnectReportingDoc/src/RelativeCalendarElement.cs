/*
 * Builds a calendar element under a relative identity, copying dates and duration type from an
 * existing element.
 */
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public class RelativeCalendarElement : ReportCalendarElement
    {
        public RelativeCalendarElement(RelativeCalendarElementIdentity id, string name, ReportCalendarElement element)
            : base(id, name, string.Empty, element?.StartDate ?? System.DateTime.MinValue, element?.EndDate ?? System.DateTime.MaxValue, element?.DurationType)
        {
            // The base arguments fall back when the element is null, so the base call completes
            // before this throws.
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }
        }
    }
}
