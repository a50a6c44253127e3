/*
 * Represents an organization hierarchy member, built either from a Level response object or from
 * separate values, whose identity carries the id, the level type and an uncategorized flag or
 * rollup mode. Every constructor rejects an empty name or currency, stores the codes and names,
 * and computes the review name once from the display name and code. The display name falls back to
 * the original name when it is empty, and Name returns it. GetLabelValue maps label ids 0, 1, 2
 * and 10 onto these values and passes other ids to the base class.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
	using System;
	using ElvaVio.Common;
	using ElvaVio.Planning.Client;
	using Throw = ElvaVio.Common.Throw;

	/// <summary>
	/// Organization level member
	/// </summary>
	public class LevelElement : PlanningElement
	{
		/// <summary>
		/// May be null or empty; DisplayName then falls back to OriginalName.
		/// </summary>
		private readonly string displayName;
		private readonly string reviewName;

		/// <summary>
		/// Identifier for the currency assigned by the organization, e.g. "CHF"
		/// </summary>
		public string CurrencyCode { get; private set; }

		/// <summary>
		/// Set only by the Level constructor and read only for label 10.
		/// </summary>
		private string ShortName { get; }

		/// <summary>
		/// Element's version name
		/// </summary>
		public string DisplayName
		{
			get
			{
				return string.IsNullOrEmpty(displayName) ? OriginalName : displayName;
			}
		}

		/// <summary>
		/// Name of the element, same as <see cref="DisplayName"/>
		/// </summary>
		public override string Name
		{
			get
			{
				return DisplayName;
			}
		}

		/// <summary>
		/// Element's original name
		/// </summary>
		public string OriginalName { get; }

		/// <summary>
		/// Element's name for reviews
		/// </summary>
		public override string ReviewName
		{
			get
			{
				return reviewName;
			}
		}

		/// <summary>
		/// Element's code
		/// </summary>
		public string Code { get; }

		/// <summary>
		/// The name is passed to the base class for both of its name arguments, but it is checked
		/// for emptiness only afterwards; a null responseLevel is rejected by CheckNotNull before
		/// any of its members are read.
		/// </summary>
		internal LevelElement(Level responseLevel, PlanningElementType levelType)
			: base(new OrganizationHierarchyIdentity(GeneralUtility.CheckNotNull(responseLevel, "responseLevel").Id, levelType), responseLevel.Name, responseLevel.Name)
		{
			if (string.IsNullOrEmpty(responseLevel.Name))
			{
				throw new ArgumentException("Value's name can't be null or empty.", "responseLevel");
			}
			if (string.IsNullOrEmpty(responseLevel.Currency))
			{
				throw new ArgumentException("Value's currency can't be null or empty.", "responseLevel");
			}
			CurrencyCode = responseLevel.Currency;
			ShortName = responseLevel.ShortName;
			Code = responseLevel.Code;
			displayName = responseLevel.DisplayName;
			OriginalName = responseLevel.Name;
			// Computed once from DisplayName and Code at construction, so it matches the final
			// display name.
			reviewName = GetReviewName(DisplayName, Code);
		}

		/// <summary>
		/// Differs from the next constructor only in giving the identity an uncategorized flag in
		/// place of a rollup mode. ShortName is not set, so label 10 returns Name.
		/// </summary>
		internal LevelElement(
			string elementId,
			string elementName,
			string elementDisplayName,
			string elementCode,
			string currencyCode,
			bool isUncategorized,
			PlanningElementType levelType)
			: base(new OrganizationHierarchyIdentity(elementId, levelType, isUncategorized), elementName, elementName)
		{
			if (string.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Value can't be null or empty.", "elementName");
			}
			if (string.IsNullOrEmpty(currencyCode))
			{
				throw new ArgumentException("Value can't be null or empty.", "currencyCode");
			}
			CurrencyCode = currencyCode;
			Code = elementCode;
			displayName = elementDisplayName;
			OriginalName = elementName;
			reviewName = GetReviewName(DisplayName, Code);
		}

		internal LevelElement(
			string elementId,
			string elementName,
			string elementDisplayName,
			string elementCode,
			string currencyCode,
			ReportElementRollupMode rollupMode,
			PlanningElementType levelType)
			: base(new OrganizationHierarchyIdentity(elementId, levelType, rollupMode), elementName, elementName)
		{
			if (string.IsNullOrEmpty(elementName))
			{
				throw new ArgumentException("Value can't be null or empty.", "elementName");
			}
			if (string.IsNullOrEmpty(currencyCode))
			{
				throw new ArgumentException("Value can't be null or empty.", "currencyCode");
			}
			CurrencyCode = currencyCode;
			Code = elementCode;
			displayName = elementDisplayName;
			OriginalName = elementName;
			reviewName = GetReviewName(DisplayName, Code);
		}

		/// <summary>
		/// Returns the value with the specified id
		/// </summary>
		/// <param name="labelId">Label value id</param>
		/// <returns>Label value corresponding to the specified id</returns>
		public override string GetLabelValue(int labelId)
		{
			// Label 0 is the display name, 1 is the code and 2 is the original name.
			switch (labelId)
			{
				case 0:
					return DisplayName;
				case 1:
					return Code;
				case 2:
					return OriginalName;
				case 10:
					// An empty short name falls back to Name, which is the display name.
					return string.IsNullOrEmpty(ShortName) ? Name : ShortName;
				default:
					return base.GetLabelValue(labelId);
			}
		}
	}
}
