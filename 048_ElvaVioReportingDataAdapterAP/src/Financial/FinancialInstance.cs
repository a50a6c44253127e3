using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
	/// <summary>
	/// Represents a financial instance for a given adapter.
	/// </summary>
	[DebuggerDisplay("{Id}")]
	public class FinancialInstance : PlanningInstance
	{
		/// <summary>
		/// The only label this instance supports; other ids get an empty name and value.
		/// </summary>
		private const int EffectiveDateLabelId = 1;

		private static readonly IEnumerable<InstanceLabelDefinition> supportedLabels = new InstanceLabelDefinition[]
				{
					new InstanceLabelDefinition(EffectiveDateLabelId, FinancialAdapter.FinancialAdapterId)
				};

		/// <summary>
		/// Initializes a new instance of the <see cref="FinancialInstance"/> class.
		/// </summary>
		/// <param name="id">The id of the instance.</param>
		/// <param name="name">The instance name.</param>
		/// <param name="defaultCurrency">The ISO code of the instance's default currency.</param>
		/// <param name="isDefault">Whether the instance is the default planning instance.</param>
		/// <param name="areElementsSecured">Whether the instance has elements secured.</param>
		public FinancialInstance(PlanningInstanceIdentity id, string name, string defaultCurrency, bool isDefault, bool areElementsSecured)
			: base(id, name, FinancialAdapter.FinancialAdapterId, defaultCurrency, isDefault, areElementsSecured)
		{
		}

		public override IEnumerable<LabelDefinition> SupportedLabels => supportedLabels;

		public override string LabelCategoryName => Strings.ModelLabelCategory;

		public override string GetLabelDisplayName(int labelId)
		{
			var displayName = string.Empty;

			if (labelId == EffectiveDateLabelId)
			{
				displayName = Strings.EffectiveDateLabelName;
			}

			return displayName;
		}

		public override string GetLabelValue(int labelId)
		{
			var labelValue = string.Empty;

			if (labelId == EffectiveDateLabelId)
			{
				var identity = GetPropertyValue(PlanningInstancePropertyIdentity.EffectiveDateIdentity);
				var identityDateTime = identity as InstanceEffectiveDateValueIdentity;

				// An unparsable or missing date yields an empty label rather than an error.
				if (identityDateTime?.Date != null && DateTime.TryParse(identityDateTime.Date, out var dateTime))
				{
					// The format is fixed, e.g. 2 March 2024 gives "2024-03-02", whatever the
					// culture.
					labelValue = dateTime.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
				}
			}

			return labelValue;
		}

		public override DataInstance ShallowClone()
		{
			// The identity is cast back to the planning type; options are copied after
			// construction, not through it.
			FinancialInstance instance = new FinancialInstance((PlanningInstanceIdentity)Id, this.Name, this.DefaultCurrencyCode, IsDefault, AreElementsSecured)
			{
				SessionTimeout = SessionTimeout
			};
			CopyOptionsTo(instance);
			return instance;
		}
	}
}
