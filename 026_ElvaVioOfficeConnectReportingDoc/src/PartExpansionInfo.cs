using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
  /// <summary>
  /// Stores information about the expanded parts and expanded children for a part.
  /// </summary>
  public class PartExpansionInfo
  {
    private readonly HierarchyOptions hierarchyOptions;
    private readonly bool supportsLookup;

    /// <summary>
    /// This dictionary is only filled when supportsLookup is true; for a duplicate criteria key,
    /// the first expanded child added keeps the entry.
    /// </summary>
    private readonly Dictionary<ReportElementCriteria, PartExpansionInfo> expandedChildrenLookup =
      new Dictionary<ReportElementCriteria, PartExpansionInfo>();

    private readonly List<HierarchyNode> children = new List<HierarchyNode>();
    private PartExpansionInfo parent;
    /// <summary>
    /// This counts expanded children separately because the children list also holds non-expanded
    /// ones.
    /// </summary>
    private int expandedChildrenCount;
    private HashSet<ReportElementType> descriptionExcludeTypes;

    public PartExpansionInfo(IEnumerable<EntityIdentity> entityIdentities) : this(entityIdentities, false)
    {
    }

    public PartExpansionInfo(IEnumerable<EntityIdentity> entityIdentities, bool supportsLookup)
    {
      // An instance must describe at least one expanded entity, so null and empty both throw.
      if (entityIdentities.IsNullOrEmpty())
      {
        throw new ArgumentException("Value can't be null or empty.", nameof(entityIdentities));
      }

      ExpandEntities = entityIdentities;
      this.supportsLookup = supportsLookup;
    }

    public PartExpansionInfo(IEnumerable<EntityIdentity> entityIdentities, HierarchyOptions hierarchyOptions) : this(entityIdentities, hierarchyOptions, false)
    {
    }

    public PartExpansionInfo(IEnumerable<EntityIdentity> entityIdentities, HierarchyOptions hierarchyOptions, bool supportsLookup) : this(entityIdentities, supportsLookup)
    {
      this.hierarchyOptions = hierarchyOptions ?? throw new ArgumentNullException(nameof(hierarchyOptions));
    }

    /// <summary>
    /// Gets the collection of expanded elements.
    /// </summary>
    public IEnumerable<EntityIdentity> ExpandEntities { get; }

    internal IEnumerable<HierarchyNode> Children => children.AsReadOnly();

    /// <summary>
    /// Gets the <see cref="HierarchyOptions"/> instance that was used when expanding this instance.
    /// </summary>
    /// <remarks>
    /// If this instance has no own options, the nearest ancestor's <see cref="HierarchyOptions"/> is returned.
    /// </remarks>
    public HierarchyOptions HierarchyOptions => hierarchyOptions ?? GetNearestAncestorHierarchyOptions();

    /// <summary>
    /// Gets a value indicating whether the instance represented by this <see cref="PartExpansionInfo"/> has expanded children.
    /// </summary>
    public bool HasExpandedChildren => expandedChildrenCount > 0;

    /// <summary>
    /// Gets the children count.
    /// </summary>
    /// <remarks>
    /// The count includes both expanded and non-expanded children.
    /// </remarks>
    public int ChildrenCount => children.Count;

    /// <summary>
    /// Gets a value indicating whether this <see cref="PartExpansionInfo"/> instance inherits the hierarchy options from its ancestors.
    /// </summary>
    public bool InheritsHierarchyOptions => hierarchyOptions is null;

    /// <summary>
    /// The set is created lazily on first exclusion; until then an empty sequence is returned
    /// instead of null.
    /// </summary>
    public IEnumerable<ReportElementType> ExcludeFromDescriptionTypes => descriptionExcludeTypes ?? Enumerable.Empty<ReportElementType>();

    /// <summary>
    /// Adds the child element to the collection of non expanded children.
    /// </summary>
    /// <param name="childCriteria">The child criteria.</param>
    /// <param name="dataInstance">The data instance.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void AddNonExpandedChild(ReportCriteria childCriteria, DataInstance dataInstance, int correlationId)
    {
      if (childCriteria is null)
      {
        throw new ArgumentNullException(nameof(childCriteria));
      }

      if (dataInstance == null)
      {
        throw new ArgumentNullException(nameof(dataInstance));
      }

      HierarchyNode node = new HierarchyNode(dataInstance, childCriteria, correlationId);
      children.Add(node);
    }

    /// <summary>
    /// Adds the child element to the collection of expanded children.
    /// </summary>
    /// <param name="childCriteria">The child criteria.</param>
    /// <param name="dataInstance">The data instance.</param>
    /// <param name="childExpansionInfo">The child expansion information.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void AddExpandedChild(ReportCriteria childCriteria, DataInstance dataInstance, PartExpansionInfo childExpansionInfo, int correlationId)
    {
      if (childCriteria is null)
      {
        throw new ArgumentNullException(nameof(childCriteria));
      }

      if (dataInstance == null)
      {
        throw new ArgumentNullException(nameof(dataInstance));
      }

      if (childExpansionInfo is null)
      {
        throw new ArgumentNullException(nameof(childExpansionInfo));
      }

      HierarchyNode node = new HierarchyNode(dataInstance, childCriteria, childExpansionInfo, correlationId);
      children.Add(node);

      // The parent link is set only for a child without its own options, because it is used only
      // to inherit the nearest ancestor's options.
      if (childExpansionInfo.hierarchyOptions is null)
      {
        childExpansionInfo.parent = this;
      }

      if (supportsLookup)
      {
        // The key is built from data-only element identities of the child, so it matches lookups
        // made with the same filtering.
        ReportElementCriteria elementCriteria = new ReportElementCriteria(childCriteria.GetElementIdentities(dataInstance, ReportElementFilterOptions.DataOnly));
        // A duplicate key is skipped rather than thrown, but the child is still added to the
        // children list and counted below.
        if (!TryGetChildExpansionInfo(elementCriteria, out _))
        {
          expandedChildrenLookup.Add(elementCriteria, childExpansionInfo);
        }
      }

      // This is incremented for every expanded child even when the lookup entry was skipped, so
      // the count can exceed the number of lookup entries.
      ++expandedChildrenCount;
    }

    /// <summary>
    /// Attempts to get the expansion information for a particular child.
    /// </summary>
    /// <param name="childCriteria">The child criteria to look up.</param>
    /// <param name="expansionInfo">The expansion information if found.</param>
    /// <returns><c>true</c> if the lookup was successful, <c>false</c> otherwise.</returns>
    public bool TryGetChildExpansionInfo(ReportElementCriteria childCriteria, out PartExpansionInfo expansionInfo)
    {
      // Lookup without the dictionary being filled would always miss, so it throws instead of
      // returning false.
      if (!supportsLookup)
      {
        throw new InvalidOperationException("The expansion info doesn't support looking up child expansion info by criteria.");
      }

      if (childCriteria == null)
      {
        throw new ArgumentNullException(nameof(childCriteria));
      }

      return expandedChildrenLookup.TryGetValue(childCriteria, out expansionInfo);
    }

    public IEnumerable<ReportCriteria> GetDescendantsCriteria(DataInstance dataInstance)
    {
      if (dataInstance == null)
      {
        throw new ArgumentNullException(nameof(dataInstance));
      }

      // Arguments are checked eagerly here; the local iterator defers the walk until enumeration,
      // so later children added before enumeration are included.
      return EnumerateDescendantsCriteria();

      IEnumerable<ReportCriteria> EnumerateDescendantsCriteria()
      {
        foreach (HierarchyNode childNode in Children)
        {
          yield return childNode.Criteria;
          // Depth-first order: each child's criteria comes before the criteria of its own
          // descendants.
          if (childNode.IsExpanded)
          {
            foreach (ReportCriteria descendantsCriterion in childNode.ExpansionInfo.GetDescendantsCriteria(dataInstance))
            {
              yield return descendantsCriterion;
            }
          }
        }
      }
    }

    public int GetDescendantsCount()
    {
      // This starts from all direct children, expanded or not, then adds each expanded child's
      // subtree. For example, 3 children where one has 2 children gives 5.
      int totalDescendantsCount = ChildrenCount;
      foreach (HierarchyNode child in Children)
      {
        if (child.ExpansionInfo != null)
        {
          totalDescendantsCount += child.ExpansionInfo.GetDescendantsCount();
        }
      }

      return totalDescendantsCount;
    }

    internal void ExcludeTypeFromDescription(ReportElementType elementType)
    {
      if (elementType == null)
      {
        throw new ArgumentNullException(nameof(elementType));
      }

      if (descriptionExcludeTypes == null)
      {
        descriptionExcludeTypes = new HashSet<ReportElementType>();
      }

      descriptionExcludeTypes.Add(elementType);
    }

    private HierarchyOptions GetNearestAncestorHierarchyOptions()
    {
      // The walk follows parent links only, which exist only up to the first ancestor having its
      // own options; null is returned if no ancestor has options.
      for (PartExpansionInfo cur = parent; cur != null; cur = cur.parent)
      {
        if (!(cur.hierarchyOptions is null))
        {
          return cur.hierarchyOptions;
        }
      }

      return null;
    }
  }
}
