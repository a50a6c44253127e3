using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// This class helps ExtendedCoordinate objects to be created from a valid coordinate and a variety of options.
    /// </summary>
    internal class ExtendedCoordinateCreationInfo
    {
        /// <summary>
        /// Gets or sets the report element.
        /// </summary>
        public ReportElementIdentity GroupElement { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in hierarchy.
        /// </summary>
        public bool IsInHierarchy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a dynamic hierarchy root.
        /// </summary>
        public bool IsDynamicHierarchyRoot { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a hierarchy root.
        /// </summary>
        public bool IsHierarchyRoot { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is an expanded descendant.
        /// </summary>
        public bool IsExpandedDescendant { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedCoordinateCreationInfo"/> class.
        /// </summary>
        public ExtendedCoordinateCreationInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedCoordinateCreationInfo"/> class.
        /// </summary>
        /// <param name="groupElement">The element on one level higher.</param>
        /// <param name="hierarchyInfo">The hierarchy info if needed.</param>
        public ExtendedCoordinateCreationInfo(ReportElementIdentity groupElement, ReportPartHierarchyInfo hierarchyInfo)
        {
            // The group element is always set, even when no hierarchy info is given.
            this.GroupElement = groupElement;
            // Without hierarchy info all four flags stay false, which reads as a plain coordinate
            // outside any hierarchy.
            if (hierarchyInfo != null)
            {
                // The flags are copied one by one and not checked against each other, so any
                // combination the hierarchy info carries, such as root and expanded descendant
                // together, is kept as is.
                this.IsInHierarchy = hierarchyInfo.IsPartOfHierarchy;
                this.IsHierarchyRoot = hierarchyInfo.IsHierarchyRoot;
                this.IsDynamicHierarchyRoot = hierarchyInfo.IsDynamicHierarchyRoot;
                this.IsExpandedDescendant = hierarchyInfo.IsExpandedDescendant;
            }
        }
    }
}
