using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents updater that removes restricted elements from criteria when they are used on sheets.
    /// </summary>
    internal class RestrictedTypeElementCriteriaUpdater : ICriteriaUpdater
    {
        private readonly DataInstance dataInstance;
        private readonly IReportElementResultProvider elementResultProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="RestrictedTypeElementCriteriaUpdater"/> class using the specified dataInstance and elementResultProvider.
        /// </summary>
        /// <param name="dataInstance">Data instance used to determine restricted elements recursively. It will be the base instance for sheet specific instance override.</param>
        /// <param name="elementResultProvider">The element result provider used to determine replacement sheet elements to use instead of restricted elements.</param>
        public RestrictedTypeElementCriteriaUpdater(DataInstance dataInstance, IReportElementResultProvider elementResultProvider)
        {
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.elementResultProvider = elementResultProvider ?? throw new ArgumentNullException(nameof(elementResultProvider));
        }

        /// <summary>
        /// Gets the operation info for this criteria provider. Determines whether element replacement needs to occur having the <see cref="CriteriaProviderOptions.SuppressRestrictedTypeElements"/>
        /// set in options. 
        /// Implements <see cref="ICriteriaUpdater.GetOperationInfo(CriteriaProviderOptions, ReportCriteria)"/>
        /// </summary>
        public CriteriaOperationInfo GetOperationInfo(CriteriaProviderOptions options, ReportCriteria criteria)
        {
            if (criteria is null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            // Replacement is only considered when the caller asks to suppress restricted types;
            // otherwise the result always reports that no update is needed.
            if ((options & CriteriaProviderOptions.SuppressRestrictedTypeElements) != 0)
            {
                // A set, so a restricted type used by several criteria elements is replaced only
                // once.
                var replacementElementTypes = new HashSet<ReportElementType>();

                // Some Element types are restricted, and the criteria contains elements of restricted types that need restricted element replacement.
                if (elementResultProvider.RestrictedTypes.Any())
                {
                    // Collect the restricted types of the criteria elements.
                    replacementElementTypes.UnionWith(
                        from element in criteria.GetElementIdentities(dataInstance)
                        where element is ITypeElementIdentity && elementResultProvider.IsTypeRestricted(element.ElementType)
                        select element.ElementType);
                }

                // Suppression alone does not trigger an update. At least one criteria element must
                // actually be of a restricted type, so criteria without such elements are left
                // alone.
                if (replacementElementTypes.Count > 0)
                {
                    return new TypeElementOperationInfo(true, replacementElementTypes);
                }
            }

            // Reached both when suppression is off and when no restricted-type elements were found
            // in the criteria.
            return new TypeElementOperationInfo(false);
        }

        /// <summary>
        /// Updates the sheet's report criteria, if the SuppressRestrictedTypeElements option is set, to prevent elements of restricted types from being include in ReportCriteria
        /// request.
        /// Implements <see cref="ICriteriaUpdater.UpdateCriteria(ReportCriteria, CriteriaOperationInfo)"/>
        /// </summary>
        public void UpdateCriteria(ReportCriteria criteria, CriteriaOperationInfo helperInfo)
        {
            if (criteria is null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            if (helperInfo is null)
            {
                throw new ArgumentNullException(nameof(helperInfo));
            }

            // Only the type list carried by TypeElementOperationInfo says which types to replace,
            // so any other operation info is rejected rather than ignored.
            if (!(helperInfo is TypeElementOperationInfo typeElementHelper))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "This argument should be of type {0}", nameof(TypeElementOperationInfo)), nameof(helperInfo));
            }

            // The element set is resolved against the same data instance that GetOperationInfo
            // used to find the restricted types.
            ReportElementSet elementSet = criteria.GetElementSet(this.dataInstance);
            // Criteria with no element set for this instance have nothing to replace, so the call
            // is a no-op.
            if (elementSet == null)
            {
                return;
            }

            // Each restricted type found earlier has its criteria elements swapped for the
            // provider's restricted elements of that type, passed by Id. An empty type list leaves
            // the set unchanged.
            foreach (ReportElementType elementType in typeElementHelper.ElementTypes)
            {
                elementSet.ReplaceElementsOfSameType(this.elementResultProvider.GetRestrictedElements(elementType).Select(e => e.Id));
            }
        }
    }
}
