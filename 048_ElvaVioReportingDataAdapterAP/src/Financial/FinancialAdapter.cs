/*
 * Connects a financial planning data source to the shared PlanningAdapter base by supplying its
 * element factories, exception handler, telemetry, report settings and request customization.
 * Initialize must run before CleanUp, CleanUpInstance or a coordinate action, because it creates
 * the show-details processor that those members use. Credential validation sends the bearer token
 * to a token-exchange endpoint on the connection's REST API URL. Model information takes two
 * requests: a version check, then a messages request only when the version response says messages
 * exist. Show details, the only coordinate action, is handed to the processor through the base
 * class's ExecutePlanningClientActionAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Common;
using ElvaVio.Planning.DataAccess;
using ElvaVio.Reporting.Common;
using Instance = ElvaVio.Planning.Client.Instance;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
	/// <summary>
	/// Communicates with Norlelix Adaptive Planning endpoints to load individual models.
	/// </summary>
	[DataAdapter(FinancialAdapter.FinancialAdapterId, "Financial Data Adapter" )]
	public class FinancialAdapter : PlanningAdapter
	{
		/// <summary>
		/// Null until Initialize runs, so CleanUp, CleanUpInstance and show-details requests made
		/// before then would throw a NullReferenceException.
		/// </summary>
		private ShowDetailsProcessor showDetailsProcessor;

		public override void Initialize(ConnectionInfo info, ISettingsProvider settingsProvider)
		{
			base.Initialize(info, settingsProvider);
			// A new processor is created on every Initialize call and replaces the previous one.
			this.showDetailsProcessor = new ShowDetailsProcessor(AdapterSettings);
		}

		protected override IPlanningElementTypeFactory ElementTypeFactory
		{
			get { return FinancialElementFactory.TypeFactory; }
		}

		/// <summary>
		/// One static factory is shared by every adapter object; ElementTypeFactory and
		/// ElementFactory both read from it, so element types and elements come from the same
		/// source.
		/// </summary>
		internal static PlanningElementFactory FinancialElementFactory { get; } = new PlanningElementFactory(new FinancialElementTypeFactory());

		protected override IPlanningElementFactory ElementFactory
		{
			get { return FinancialElementFactory; }
		}

		protected override string ForbiddenUserErrorMessage => Planning.Common.Resources.NorlelixFinanicalLoginAuthenticationError;

		/// <summary>
		/// A new handler is created each time this property is read.
		/// </summary>
		internal override IPlanningClientExceptionHandler PlanningClientExceptionHandler => new FinancialClientExceptionHandler();

		internal override PlanningTelemetryFactory TelemetryFactory { get; } = new FinancialTelemetryFactory();

		public override ProductFeatures SupportedFeatures => ProductFeatures.DrillDown | ProductFeatures.ShowDetails | ProductFeatures.EffectiveDate;

		/// <summary>
		/// Returns None for any instance, including null, without looking at it.
		/// </summary>
		public override Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync(DataInstance dataInstance)
		{
			return Task.FromResult(InstanceProductFeatures.None);
		}

		public override string GetDataSourceName()
		{
			return ConnectionInfo?.Name;
		}

		public override string GetAdapterTitle()
		{
			return Strings.FinancialAdapterTitle;
		}

		public override int Id
		{
			get
			{
				return FinancialAdapterId;
			}
		}

		/// <summary>
		/// FinancialElementTypeFactory keeps its own copy of this value (3), so the two must change
		/// together.
		/// </summary>
		public const int FinancialAdapterId = 3;

		public override IReportSettings GetReportSettings()
		{
			return new FinancialReportSettings();
		}

		protected override bool IsAlternateTimeHierarchySupported
		{
			get
			{
				//The financial adapter uses the Calendar provider class for the built in time members
				return false;
			}
		}

		/// <summary>
		/// IsAlternateTimeHierarchySupported is always false here, and the aggregator passes it to
		/// its CalendarProvider.
		/// </summary>
		protected override PlanningElementAggregator GetElementAggregator(IPlanningDataProvider provider, string defaultCurrencyCode)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("provider");
			}

			if (string.IsNullOrEmpty(defaultCurrencyCode))
			{
				throw new ArgumentException("Value can't be null or empty.", "defaultCurrencyCode");
			}

			return new FinancialElementAggregator(provider, ElementFactory, defaultCurrencyCode, IsAlternateTimeHierarchySupported);
		}

		/// <summary>
		/// Returns true only when the connection is a PlanningConnectionInfo, the credential is a
		/// FinancialsTokenCredential, and the exchange returns data with an empty error; any other
		/// credential type gives false.
		/// </summary>
		public override async Task<bool> ValidateCredentialAsync()
		{
			if (Credential == null)
			{
				return false;
			}

			//Validates Financial Authentication 
			if (ConnectionInfo is PlanningConnectionInfo planningConnectionInfo && Credential is FinancialsTokenCredential tokenCredential)
			{
				var requestForToken = new FinancialTokenExchangeRequest(planningConnectionInfo.NorlelixRestApiUrl, new NorlelixTokenApiDataProvider());
				var response = await requestForToken.GetDataAsync("Bearer", tokenCredential.Token).ConfigureAwait(false);

				if (response?.Data != null && string.IsNullOrEmpty(response.Error))
				{
					return true;
				}
			}

			return false;
		}

		public override void CleanUp()
		{
			showDetailsProcessor.CleanUp();
			base.CleanUp();
		}

		public override void CleanUpInstance(DataInstance dataInstance)
		{
			showDetailsProcessor.CleanUpInstance(dataInstance);
			base.CleanUpInstance(dataInstance);
		}

		/// <summary>
		/// The first request finds whether the caller's elements version matches the server's
		/// current model version. If the response reports messages, a second request collects them.
		/// </summary>
		public override async Task<ModelInformation> GetModelInformationAsync(Identity elementsVersionId, DataInstance dataInstance)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));

			// Any identity that is not an ElementsVersionIdentity becomes null and is then
			// compared as "", so areCurrent is false unless the server's current version is empty.
			var elementsVersion = elementsVersionId as ElementsVersionIdentity;
			var instanceInfo = PlanningInstance.CreateInstanceInfo(dataInstance);
			// Without model versioning, a default ModelInformation is returned and no request is
			// sent.
			if (!instanceInfo.UseModelVersioning)
			{
				return new ModelInformation();
			}

			var liveDataProvider = DataProviderFactory.Create(Credential, CreateRequestCustomization(Credential), false, false, instanceInfo);

			// Set inside the first lambda and read again when building the result of the second
			// request, so it is declared outside both.
			var areCurrent = false;
			try
			{
				var hasMessages = await ExecutePlanningClientActionAsync(async () =>
				{
					var response = await liveDataProvider.SubmitAsync(new ModelVersionRequest(), CancellationToken.None).ConfigureAwait(false);
					areCurrent = response.Output.ModelVersion.CurrentVersion.Equals(elementsVersion?.Id ?? "", StringComparison.Ordinal);

					return response.Output.HasMessages;
				}).ConfigureAwait(false);

				// When hasMessages is false the call ends here; otherwise control falls through to
				// the messages request.
				if (!hasMessages)
				{
					return new ModelInformation(areCurrent);
				}
			}
			catch (PlanningClientException exception) when (exception.MessageKey != "show-message" && exception.MessageKey != "500")
			{
				Logger.LogException(exception, "Unable to retrieve model version from data source.");
				return new ModelInformation();
			}

			try
			{
				var result = await ExecutePlanningClientActionAsync(async () =>
				{
					var response = await liveDataProvider.SubmitAsync(new ModelMessagesRequest(), CancellationToken.None).ConfigureAwait(false);

					var resultMessages = new List<ResultMessage>(response.Messages.Count);

					foreach (var message in response.Messages)
					{
						// One "show-message" entry aborts the whole result, and the catch filter
						// below lets it escape. For example, messages [info, show-message] add the
						// first and then throw, so the caller gets no messages.
						if (message.Key == "show-message")
						{
							throw new PlanningClientException(message.Text, message.Key);
						}
						else
						{
							resultMessages.Add(new ResultMessage(message.Text, message.MessageType.ToResultMessageType()));
						}
					}

					return new ModelInformation(areCurrent, resultMessages);
				}).ConfigureAwait(false);

				return result;
			}
			catch (PlanningClientException exception) when (exception.MessageKey != "show-message" && exception.MessageKey != "500")
			{
				// There's nothing to do if he can't get the messages here.
				Logger.LogException(exception, "Unable to retrieve model messages from data source.");
				return new ModelInformation();
			}
		}

		public override void InvalidateCredential()
		{
			// Nothing to do for the financial adapter
		}

		public override IEnumerable<CoordinateAction> GetSupportedCoordinateActions()
		{
			return new[] { showDetailsAction };
		}

		protected override async Task<CoordinateActionResult> GetCoordinateActionResultInternal(CoordinateActionRequest request, DataInstance dataInstance, CancellationToken cancellationToken)
		{
			Throw.IfNull(request, "request");
			Throw.IfNull(dataInstance, nameof(dataInstance));

			// Any action other than the single showDetailsAction is rejected before the request
			// type is checked.
			if (request.ActionId != showDetailsAction.Identity)
			{
				throw new NotSupportedException(string.Format("The action {0} is not supported by the Financial adapter.", request.ActionId));
			}

			var customRequest = Throw.IfNotOfType<CustomCoordinateActionRequest>(request, "request");
			var actionRequest = new ShowDetailRequest(customRequest.CoordinateElements, customRequest.Payload.ElementsVersion);
			// The provider factory is set up on demand when the base has not yet created it.
			if(DataProviderFactory == null)
			{
				SetPlanningProviderFactory();
			}
			return await ExecutePlanningClientActionAsync(() => showDetailsProcessor.GetShowDetailsResult(DataProviderFactory, Credential, actionRequest, dataInstance, customRequest.Payload.CalendarResult, CreateRequestCustomization(Credential), cancellationToken)).ConfigureAwait(false);
		}

		protected override IRequestCustomization CreateRequestCustomization(ICredential credential)
		{
			return new FinancialRequestCustomization(credential);
		}

		protected override DataInstance CreateDataInstance(Instance instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			// SessionTimeout is read as minutes; for example, 30 becomes a 30-minute TimeSpan.
			var dataInstance = new FinancialInstance(new PlanningInstanceIdentity(instance.Code), instance.Name, instance.SystemCurrencyISOCode, instance.IsDefault, AreElementsSecured(instance))
			{
				SessionTimeout = TimeSpan.FromMinutes(instance.SessionTimeout)
			};

			// The option is set only when the instance has it, so instances without it stay
			// unversioned and GetModelInformationAsync returns early for them.
			if (instance.HasOption(InstanceOption.ModelVersioning))
			{
				dataInstance.SetOptionValue(InstanceOption.ModelVersioning, true);
			}

			return dataInstance;
		}

		protected override ILoggerConfiguration GetLoggerConfiguration(ConnectionInfo connectionInfo, ICredential credential, IEnumerable<KeyValuePair<string, string>> additionalLogInfo, LogLevel minimumLevel)
		{
			return null;
		}

		protected override ILoggerConfiguration GetMetricsLoggerConfiguration(ConnectionInfo connectionInfo, ICredential credential, IEnumerable<KeyValuePair<string, string>> additionalLogInfo)
		{
			return null;
		}

		/// <summary>
		/// The same object is returned by GetSupportedCoordinateActions and used for the identity
		/// check in GetCoordinateActionResultInternal.
		/// </summary>
		private readonly CoordinateAction showDetailsAction = new ShowDetailsAction();
	}
}
