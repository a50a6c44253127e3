/*
 * Holds five immutable flags that describe where a report part sits in a hierarchy.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	public class ReportPartHierarchyInfo
	{
		/// <summary>
		/// Shared instance with all flags false, for parts outside any hierarchy.
		/// </summary>
		public static readonly ReportPartHierarchyInfo Default = new ReportPartHierarchyInfo(isPartInHierarchy: false, isHierarchyRoot: false, isDynamicHierarchyRoot: false, isParent: false, isExpandedDescendant: false);

		public bool IsPartOfHierarchy
		{
			get;
		}

		public bool IsHierarchyRoot
		{
			get;
		}

		public bool IsDynamicHierarchyRoot
		{
			get;
		}

		public bool IsParent
		{
			get;
		}

		public bool IsExpandedDescendant
		{
			get;
		}

		public ReportPartHierarchyInfo(bool isPartInHierarchy, bool isHierarchyRoot, bool isDynamicHierarchyRoot, bool isParent, bool isExpandedDescendant)
		{
			IsPartOfHierarchy = isPartInHierarchy;
			IsHierarchyRoot = isHierarchyRoot;
			IsDynamicHierarchyRoot = isDynamicHierarchyRoot;
			IsParent = isParent;
			IsExpandedDescendant = isExpandedDescendant;
		}
	}
}
