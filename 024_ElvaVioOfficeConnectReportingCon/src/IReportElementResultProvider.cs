using System.Collections.Generic;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;


namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Interface for getting report element results.
    /// </summary>
    public interface IReportElementResultProvider
    {
        /// <summary>
        /// The Set of Defaults (row, column and simple) for the result.
        /// </summary>
        IEnumerable<ReportElement> Defaults { get; }

        /// <summary>
        /// The full hierarchy result tree.
        /// </summary>
        IHierarchyResult HierarchyResult { get; }

        /// <summary>
        /// The Element type sets required for the result.
        /// </summary>
        IEnumerable<RequiredElementTypeSet> RequiredElementTypeSets { get; }

        /// <summary>
        /// The collection of restricted root elements.
        /// </summary>
        IEnumerable<ReportElement> RestrictedRootElements { get; }

        /// <summary>
        /// Restricted element types for the result.
        /// </summary>
        IEnumerable<ReportElementType> RestrictedTypes { get; }

        /// <summary>
        /// The collection of element types to use when setting values.
        /// </summary>
        IEnumerable<ReportElementType> SetValuesRestrictMultipleTypes { get; }

        /// <summary>
        /// Provides the element node for the given identity.
        /// </summary>
        /// <param name="identity"></param>
        ReportElementNode GetNode(EntityIdentity identity);

        /// <summary>
        /// Provides a element type from the result element types list.
        /// </summary>
        ReportElementType GetElementType(Identity identity);

        /// <summary>
        /// Provides an element type that matches the given type from the result element types.
        /// </summary>
        ReportElementType GetResolvedElementType(ReportElementType type);

        /// <summary>
        /// Provides a list of report elements that match the restricted type.
        /// </summary>
        /// <param name="elementType">The restricted element type.</param>
        IEnumerable<ReportElement> GetRestrictedElements(ReportElementType elementType);

        /// <summary>
        /// Provides a list of report elements that match the restricted root type.
        /// </summary>
        /// <param name="elementType">The restricted element type.</param>
        IEnumerable<ReportElement> GetRootRestrictedElements(ReportElementType elementType);

        /// <summary>
        /// Helper method to determine if an element identity is only in the filter and not on the rows or columns.
        /// </summary>
        bool IsFilterOnlyElement(ReportElementIdentity elementIdentity);

        /// <summary>
        /// Helper method to determine if an element type has any restricted elements associated with it.
        /// </summary>
        bool IsTypeRestricted(ReportElementType elementType);

        /// <summary>
        /// Report element access to help with checking ancestors and providing an indexed lookup. Create/check the backing collections.
        /// </summary>
        IReportElementAccess ReportElementAccess { get; }
    }
}
