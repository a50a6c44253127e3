/*
 * Builds the data for a document-settings view and writes edited settings back into the active
 * workbook's report definition. GetDocumentSettingsInfoAsync combines the two currency
 * descriptions, a sample number split into integral and decimal text, a preview for each rounding
 * option, and suppression and option info read from the current definition. Definitions come from
 * GetDocumentDefinitionCoreAsync. It returns defaults when the workbook has no document id, and
 * otherwise a DeepClone of the stored definition. ApplyAsync takes either a whole definition or
 * rebuilds one from SuppressionInfo and SettingsOptionInfo on a fresh copy. It then passes the
 * definition to DocumentDefinitionOperation, wrapped in a ReportSuppressionOperation when the
 * suppression flags differ from the stored ones.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
	public class DocumentSettingsClient : IDocumentSettingsClient
	{
		private readonly ISpreadsheetApplicationClientAsync applicationClient;
		private readonly IDocumentManager documentManager;
		private readonly IDataAdapterDefinitionProvider dataAdapterDefinitionProvider;
		/// <summary>
		/// Passed unchanged into every DocumentSettingsInfo; the constructor rejects null or
		/// whitespace.
		/// </summary>
		private readonly string organizationCurrencyDescription;
		private readonly string defaultCurrencyDescription;
		/// <summary>
		/// Used only when a default definition is built for a workbook that has no document id yet.
		/// </summary>
		private readonly DateTime reportDate;

		// Starting number for preview of decimal and precision in settings
		private const double InitialSampleRawNumber = 2228882288.1234;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentSettingsClient"/> class.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="applicationClient">The application client.</param>
		/// <param name="dataAdapterDefinitionProvider">The data adapter definition provider.</param>
		/// <param name="organizationCurrencyDescription">The organization currency description.</param>
		/// <param name="defaultCurrencyDescription">The default currency description.</param>
		public DocumentSettingsClient(ISpreadsheetApplicationClientAsync applicationClient, IDocumentManager documentManager, IDataAdapterDefinitionProvider dataAdapterDefinitionProvider, string organizationCurrencyDescription, string defaultCurrencyDescription, DateTime reportDate)
		{
			this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
			this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
			this.dataAdapterDefinitionProvider = Throw.IfNull(dataAdapterDefinitionProvider, nameof(dataAdapterDefinitionProvider));
			this.organizationCurrencyDescription = Throw.IfNullOrWhiteSpace(organizationCurrencyDescription, nameof(organizationCurrencyDescription));
			this.defaultCurrencyDescription = Throw.IfNullOrWhiteSpace(defaultCurrencyDescription, nameof(defaultCurrencyDescription));

			this.reportDate = reportDate;
		}

		/// <summary>
		/// Returns information to populate document settings.
		/// </summary>
		/// <returns></returns>
		public async Task<DocumentSettingsInfo> GetDocumentSettingsInfoAsync(DataInstance dataInstance)
		{
			// With en-US formatting, Math.Truncate(2228882288.1234) gives 2228882288, and "n0"
			// renders it as "2,228,882,288".
			var sampleRawNumberIntegral = Math.Truncate(InitialSampleRawNumber).ToString("n0", System.Globalization.CultureInfo.CurrentCulture);
			// The fractional part is about 0.1234; ".####" drops the leading zero and keeps at
			// most four digits, giving ".1234" with the current culture's decimal separator.
			var sampleRawNumberDecimal = (InitialSampleRawNumber - Math.Truncate(InitialSampleRawNumber)).ToString(".####", System.Globalization.CultureInfo.CurrentCulture);

			// Select is deferred, so each option's previews are computed only when the sequence is
			// enumerated, and again on each enumeration.
			var roundingInfo = RoundingHelper.GetRoundingListForOptions().Select(kv => new RoundingInfo(kv.Key, kv.Value, GetRoundedNumberIntegral(kv.Key), GetRoundedNumberDecimal(kv.Key)));

			// Goes through the public method so a null dataInstance is rejected. When a stored
			// document yields no definition, the result is null and the next line throws.
			var definition = await GetDocumentDefinitionAsync(dataInstance).ConfigureAwait(false);
			var suppressionInfo = GetSuppressionInfo(definition);
			var settingsOption = GetSettingsOptionInfo(definition);

			return new DocumentSettingsInfo(organizationCurrencyDescription, defaultCurrencyDescription, sampleRawNumberIntegral, sampleRawNumberDecimal, roundingInfo, settingsOption, suppressionInfo);
		}

		/// <summary>
		/// Returns document definition.
		/// </summary>
		/// <returns></returns>
		public async Task<ReportDocumentDefinition> GetDocumentDefinitionAsync(DataInstance dataInstance)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));

			return await this.GetDocumentDefinitionCoreAsync(dataInstance).ConfigureAwait(false);
		}

		public static SuppressionInfo GetSuppressionInfo(ReportDocumentDefinition definition)
		{
			Throw.IfNull(definition, nameof(definition));

			return new SuppressionInfo(definition);
		}

		public static SettingsOptionInfo GetSettingsOptionInfo(ReportDocumentDefinition definition)
		{
			Throw.IfNull(definition, nameof(definition));

			return new SettingsOptionInfo(definition);
		}

		public async Task<bool> ApplyAsync(DataInstance dataInstance, ReportDocumentDefinition definition)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));
			Throw.IfNull(definition, nameof(definition));

			// Re-read from the workbook only so its suppression flags can be compared with the
			// requested ones.
			var original = await GetDocumentDefinitionCoreAsync(dataInstance).ConfigureAwait(false);
			var suppressions = original.Suppressions;

			var workbookClient = this.applicationClient.GetActiveWorkbookClient();

			var operation = new DocumentDefinitionOperation(workbookClient, this.documentManager);

			// Check if we need to remove suppressions to set the new settings
			if (!suppressions.Equals(definition.Suppressions))
			{
				await new ReportSuppressionOperation(
					this.documentManager, workbookClient, this.applicationClient)
					.ExecuteWithoutSuppressionAsync(
						async () =>
							{
								await operation.UpdateDefinitionAsync(definition).ConfigureAwait(false);
							})
					.ConfigureAwait(false);
			}
			else
			{
				await operation.UpdateDefinitionAsync(definition).ConfigureAwait(false);
			}

			// Returns true whenever the update completes; failures surface as exceptions rather
			// than false.
			return true;
		}

		public async Task<bool> ApplyAsync(DataInstance dataInstance, SuppressionInfo suppressionInfo, SettingsOptionInfo optionInfo)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));
			Throw.IfNull(suppressionInfo, nameof(suppressionInfo));
			Throw.IfNull(optionInfo, nameof(optionInfo));

			// Starts from a fresh copy of the current definition and overwrites only the fields
			// that the two info objects carry.
			var existing = await this.GetDocumentDefinitionCoreAsync(dataInstance, suppressionInfo, optionInfo).ConfigureAwait(false);

			return await this.ApplyAsync(dataInstance, existing).ConfigureAwait(false);
		}

		private async Task<ReportDocumentDefinition> GetDocumentDefinitionCoreAsync(DataInstance dataInstance, SuppressionInfo suppressionInfo, SettingsOptionInfo optionInfo)
		{
			Throw.IfNull(suppressionInfo, nameof(suppressionInfo));
			Throw.IfNull(optionInfo, nameof(optionInfo));

			var definition = await this.GetDocumentDefinitionCoreAsync(dataInstance).ConfigureAwait(false);

			// Each of the four flags is set or cleared on its own, so suppression bits outside
			// these four keep their current state.
			SetSuppression(definition, ReportSuppressions.HideColumnsWithAllZeros, suppressionInfo.HideColumnsWithAllZeros);
			SetSuppression(definition, ReportSuppressions.HideRowsWithAllZeros, suppressionInfo.HideRowsWithAllZeros);
			SetSuppression(definition, ReportSuppressions.HideRowsWithNoData, suppressionInfo.HideRowsWithNoData);
			SetSuppression(definition, ReportSuppressions.HideColumnsWithNoData, suppressionInfo.HideColumnsWithNoData);

			definition.Options.DisplayZeroForBlank = optionInfo.ShowZeroInCellsWithNoData;
			definition.Options.AutoFitColumnsOnRefresh = optionInfo.AutoFitColumnsOnRefresh;
			definition.Options.ClearDataOnSave = optionInfo.ClearDataOnSave;
			definition.Options.Rounding = optionInfo.Rounding;
			// Writes into the adapter settings found under the definition's own DataAdapterId, not
			// the one on dataInstance.
			definition.ReportSettings.GetAdapterSettings(definition.InstanceInfo.DataAdapterId).ReportSettings.UseLevelCurrency = optionInfo.UseOrganizationHierarchyElementCurrency;

			return definition;
		}

		private async Task<ReportDocumentDefinition> GetDocumentDefinitionCoreAsync(DataInstance dataInstance)
		{
			// Get settings from client
			var workbookClient = this.applicationClient.GetActiveWorkbookClient();
			var documentId = await workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
			// Fetched on every call, but read only on the default path below.
			var adapterSettings = this.dataAdapterDefinitionProvider.GetReportSettings(dataInstance.DataAdapterId);

			// If there is no definition return defaults
			if (documentId == Guid.Empty)
			{
				var reportOptions = new ReportOptions(adapterSettings.AreDatesRelativeDefault) { EnableUnknownFilters = adapterSettings.EnableUnknownFilters }
					.ReadSettings(this.applicationClient.ApplicationSettings);

				return new ReportDocumentDefinition(this.reportDate, new ReportInstanceInfo(dataInstance), reportOptions);
			}

			// Else return existing definition
			var document = this.documentManager.GetDocument(documentId);
			var definition = document.GetDefinition<ReportDocumentDefinition>();
			// A null definition stays null, so callers can receive null here.
			definition = definition?.DeepClone() as ReportDocumentDefinition;

			return definition;
		}

		/// <summary>
		/// Shifts the sample number by 10 to the power of the rounding value. For a value of 3:
		/// 2228882288.1234 / 1000 = 2228882.2881234, which rounds to 2228882.2881. Rounding.None
		/// keeps the raw sample.
		/// </summary>
		private static double GetFormattedRoundedNumber(Rounding roundTo)
		{
			var roundedNumber = InitialSampleRawNumber;
			if (roundTo != Rounding.None)
			{
				// Rounding to 4 decimal places to eliminate IEEE inaccuracies
				roundedNumber = Math.Round(InitialSampleRawNumber / Math.Pow(10, (int)roundTo), 4);
			}

			return roundedNumber;
		}

		private static string GetRoundedNumberIntegral(Rounding rounding)
		{
			// For a rounding value of 3 this yields "2,228,882" under en-US formatting.
			return Math.Truncate(GetFormattedRoundedNumber(rounding)).ToString("n0", System.Globalization.CultureInfo.CurrentCulture);
		}

		private static string GetRoundedNumberDecimal(Rounding rounding)
		{
			// Computes the rounded number twice and keeps at most two fractional digits. For a
			// rounding value of 3: 0.2881 becomes ".29". For Rounding.None: 0.1234 becomes ".12".
			return (GetFormattedRoundedNumber(rounding) - Math.Truncate(GetFormattedRoundedNumber(rounding))).ToString(".##", System.Globalization.CultureInfo.CurrentCulture);
		}

		private static void SetSuppression(ReportDocumentDefinition definition, ReportSuppressions flag, bool set)
		{
			if (set)
			{
				// OR-ing in a flag that is already set leaves the value unchanged.
				definition.Suppressions |= flag;
			}
			else
			{
				// Clears only this flag. For example, with A|B and flag B, the result is A.
				definition.Suppressions &= ~flag;
			}
		}
	}
}
