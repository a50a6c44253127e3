using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

using System;
using System.Collections.Generic;
using System.Linq;

using static ElvaVio.Common.GeneralUtility;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
	/// <summary>
	/// Adds currency identities to report criteria supplied to the REST API for report criteria.
	/// </summary>
	internal class CurrencyHelper : ICriteriaUpdater
	{
		private readonly DataInstance dataInstance;
		private readonly IHierarchyResult hierarchyResult;
		private readonly bool useCorporateCurrency;

		public CurrencyHelper(DataInstance dataInstance, IHierarchyResult hierarchyResult, bool useCorporateCurrency)
		{
			dataInstance.CheckNotNull(nameof(dataInstance));
			hierarchyResult.CheckNotNull(nameof(hierarchyResult));

			this.dataInstance = dataInstance;
			this.hierarchyResult = hierarchyResult;
			this.useCorporateCurrency = useCorporateCurrency;
		}

		/// <summary>
		/// Update the specified criteria with currency information as
		/// indicated by the helperInfo argument.
		/// </summary>
		/// <param name="criteria">The report criteria to update.</param>
		/// <param name="helperInfo">The parameter
		/// that specifies how to update the supplied criteria, as returned from GetOperationInfo.</param>
		public void UpdateCriteria(ReportCriteria criteria, CriteriaOperationInfo helperInfo)
		{
			if (helperInfo == null)
			{
				throw new ArgumentNullException(nameof(helperInfo));
			}

			// Null criteria are ignored, but a null helperInfo is rejected first.
			if (criteria == null)
			{
				return;
			}

			ReportElementSet set = criteria.GetElementSet(this.dataInstance);
			this.AddElement(set, helperInfo);
		}

		/// <summary>
		/// Examine a set of criteria to determine the operations that need to be performed to
		/// inject currencies types into the report.
		/// </summary>
		/// <param name="options">The options that control currency injection.</param>
		/// <param name="criteria">The report criteria to examine.</param>
		/// <returns>A helperInfo argument that can be passed to UpdateCriteria.</returns>
		public CriteriaOperationInfo GetOperationInfo(CriteriaProviderOptions options, ReportCriteria criteria)
		{
			if (criteria == null)
			{
				throw new ArgumentNullException(nameof(criteria));
			}

			bool suppressOrgHierarchyInjection = options.HasFlag(CriteriaProviderOptions.SuppressOrganizationHierarchyCurrencyInjection);
			bool suppressInjection = !options.HasFlag(CriteriaProviderOptions.SuppressCurrencyInjection);
			bool disableCurrency = false;
			ReportElementIdentity currencyIdentity = null;
			ReportElementType currencyType = null;

			ReportElementSet set = criteria.GetElementSet(this.dataInstance);
			if (set != null)
			{
				(currencyIdentity, currencyType) = this.GetCurrency(set, suppressOrgHierarchyInjection);
				// Records whether the resolved currency is disabled in the set, and this is passed
				// on in the operation info.
				disableCurrency = (currencyIdentity != null) && set.IsElementDisabled(currencyIdentity);
			}

			return new ElementInjectionOperationInfo(disableCurrency, suppressOrgHierarchyInjection, suppressInjection, currencyIdentity, currencyType);
		}

		private void AddElement(ReportElementSet set, CriteriaOperationInfo helperInfo)
		{
			// A missing set, an info object of another kind, or a set with no elements is left
			// unchanged.
			if (set == null || !(helperInfo is ElementInjectionOperationInfo info) || !set.ElementIdentities().Any())
			{
				return;
			}

			// Is there currently a currency element in this report?
			ReportElementIdentity currentCurrency = set.ElementIdentities(ReportElementFilterOptions.ExcludeLookups).SingleOrDefault(i => i.ElementType.Equals(this.hierarchyResult.DefaultCurrency?.Id.ElementType));

			ReportElementIdentity injectedIdentity = info.InjectedIdentity;
			ReportElementType elementType = info.AssociatedType;

			// Has the calling code requested that a currency automatically
			// be applied?
			if (injectedIdentity == null)
			{
				// No currency was supplied, so determine the currency to inject.
				(injectedIdentity, elementType) = this.GetCurrency(set, info.RequiresInjection);
			}

			bool identityIsSame = currentCurrency == injectedIdentity;

			// An existing currency is dropped when no currency is to be injected or when it
			// differs from the chosen one.
			if (currentCurrency != null && (injectedIdentity == null || !identityIsSame))
			{
				// Remove the existing currency element identity.
				set.RemoveElementIdentity(currentCurrency);
			}

			// When the chosen currency is already present, it is kept and nothing is added twice.
			if (injectedIdentity == null || identityIsSame)
			{
				return;
			}

			// Add the new top-level currency.
			set.AddElementIdentity(new InjectedElementIdentity(injectedIdentity, elementType));
		}

		private (ReportElementIdentity currency, ReportElementType type) GetCurrency(ReportElementSet set, bool injectDefaultCurrency)
		{
			var hierarchyIdentities = new List<IOrganizationHierarchyIdentity>();
			var nodeCurrencyIdentityList = new HashSet<ReportElementIdentity>();

			foreach (ReportElementIdentity identity in set.ElementIdentities())
			{
				// A currency the user added and left enabled takes priority over any currency the
				// org hierarchy would suggest, so the scan stops here with nothing to inject.
				if (identity.ElementType.Equals(hierarchyResult.DefaultCurrency?.Id.ElementType) &&
					!(identity is InjectedElementIdentity) && set.IsElementEnabled(identity))
				{
					// Report already has a currency injected - leave it as is
					// even if it does not match the org hierarchy.
					return (null, null);
				}
				else if (identity is IOrganizationHierarchyIdentity hierarchyIdentity)
				{
					hierarchyIdentities.Add(hierarchyIdentity);

					// Organization nodes with no currency still count as hierarchy identities, but
					// they add no node currency.
					ReportElementIdentity nodeCurrency = hierarchyResult.GetCurrency(hierarchyIdentity)?.Id;
					if (nodeCurrency != null)
					{
						nodeCurrencyIdentityList.Add(nodeCurrency);
					}
				}
			}

			// Unless injection is forced, nothing is added when the corporate currency is
			// configured or no organization is selected.
			if (!injectDefaultCurrency)
			{
				if (this.useCorporateCurrency || hierarchyIdentities.Count == 0)
				{
					// If no hierarchy identities exist in current criteria, no currency is needed.
					return (null, null);
				}
			}

			// From here on, DefaultCurrency must be non-null, because its Id is read without a
			// null check.
			if (this.useCorporateCurrency)
			{
				return (this.hierarchyResult.DefaultCurrency.Id, this.hierarchyResult.DefaultCurrencyType); // Default currency for the instance.
			}

			// Node currencies are kept in a set, so organizations sharing a currency count once.
			// For example, two organizations that both use the same currency give a count of 1.
			if (nodeCurrencyIdentityList.Count == 0)
			{
				// Unable to attach to a currency.
				return (null, null);

			}
			else if (nodeCurrencyIdentityList.Count == 1)
			{
				// Only when every selected organization resolves to the same currency is that node
				// currency used.
				return (nodeCurrencyIdentityList.First(), this.hierarchyResult.HierarchyType);
			}
			else
			{
				// If the selected organizations resolve to two or more different currencies,
				// amounts cannot share one node currency, so the corporate default is used
				// instead.
				return (this.hierarchyResult.DefaultCurrency.Id, this.hierarchyResult.DefaultCurrencyType);
			}
		}
	}
}
