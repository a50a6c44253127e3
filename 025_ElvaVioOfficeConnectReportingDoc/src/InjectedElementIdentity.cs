/*
 * Identifies a report element by wrapping another identity through the base class, optionally
 * tagged with a report element type; the one-argument constructor leaves that type null, so
 * HasAssociatedType reports false.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public class InjectedElementIdentity : WrappedReportElementIdentity
    {
        public ReportElementType AssociatedType { get; private set; }

        public bool HasAssociatedType => AssociatedType != null;


        public InjectedElementIdentity(ReportElementIdentity wrappedElementId) : base(wrappedElementId)
        {
        }

        public InjectedElementIdentity(ReportElementIdentity wrappedElementId,
            ReportElementType associatedType) : base(wrappedElementId)
        {
            AssociatedType = associatedType;
        }
    }
}
