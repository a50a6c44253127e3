using ElvaVio.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Instance = ElvaVio.Common.Instance;
using Period = ElvaVio.Planning.Client.Period;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	/// <summary>
	/// Provides access to the planning API.
	/// </summary>
	/// <seealso cref="System.IDisposable" />
	public class AdaptiveAPI : IPlanningElementProvider, IDisposable
	{

		/// <summary>
		/// Default request timeout in ms.
		/// </summary>
		private const int DefaultRequestTimeout = 300 * 1000;

		/// <summary>
		/// Maximum allowed cells returned for the sheet.
		/// </summary>
		private const int MaximumAllowedCells = 500000;

		/// <summary>
		/// View by plan value for <see cref="ExcelPlanningRequest{TResponse}.ViewMode"/> member.
		/// </summary>
		private const string ViewByPlanAttributeValue = "plan";

		/// <summary>
		/// View by account value for <see cref="ExcelPlanningRequest{TResponse}.ViewMode"/> member.
		/// </summary>
		private const string ViewByAccountAttributeValue = "account";

		/// <summary>
		/// Error message indicating a model error.
		/// </summary>
		private const string SheetModelTimeoutError = "Invalid sheet feeder serial";

		/// <summary>
		/// The element access control option value from <see cref="ElvaVio.Planning.Client.Instance.Options"/>.
		/// </summary>
		/// <value>
		/// The element access control option value from <see cref="ElvaVio.Planning.Client.Instance.Options"/>.
		/// </value>
		private const string ElementAccessControlOption = "DIMENSION_ACCESS_CONTROL";

		/// <summary>
		/// The planning product code value from <see cref="ElvaVio.Planning.Client.Instance.Products"/>.
		/// </summary>
		/// <value>
		/// The planning product code value from <see cref="ElvaVio.Planning.Client.Instance.Products"/>.
		/// </value>
		private const string PlanningProductCode = "PLANNING";

		/// <summary>
		/// The excel interface for planning option value from <see cref="ElvaVio.Planning.Client.Instance.Options"/>.
		/// </summary>
		/// <value>
		/// The excel interface for planning code value from <see cref="ElvaVio.Planning.Client.Instance.Options"/>.
		/// </value>
		private const string ExcelInterfaceForPlanningOption = "EXCEL_INTERFACE";

		/// <summary>
		/// Telemetry requests are redirected to this path before they are queued.
		/// </summary>
		private const string TelemetryUriPathOverride = "/api/rest/appmetrics/v1/default/logs";

		/// <summary>
		/// Logout requests are redirected to this path before they are sent.
		/// </summary>
		private const string InvalidateCredentialUriPathOverride = "/api/rest/security/v1/default/ralogout";

		/// <summary>
		/// Runs queued telemetry submissions, and is the only member that Dispose releases.
		/// </summary>
		private readonly ActionQueue telemetryQueue;

		/// <summary>
		/// Helper that filters the planning instances and converts them to client instances.
		/// </summary>
		private static readonly PlanningInstanceHelper<Instance> planningInstanceHelper = new PlanningInstanceHelper<Instance>(CreatePlanningInstance, IsValidPlanningInstance);

		/// <summary>
		/// A value indicating whether this instance is disposed.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Factory for instances of <see cref="System.Net.Http.HttpClient"/>.
		/// </summary>
		private static System.Net.Http.IHttpClientFactory httpClientFactory;

		/// <summary>
		/// Gets the value of the <see cref="ExcelPlanningRequest{TResponse}.ViewMode"/> member associated with the specified <see cref="ViewMode"/>..
		/// </summary>
		/// <param name="viewMode">The view mode.</param>
		/// <returns>The value of the <see cref="ExcelPlanningRequest{TResponse}.ViewMode"/> member.</returns>
		private static string GetViewModeAttributeValue(ViewMode viewMode)
		{
			// Every mode other than ViewByPlan, including Default, maps to "account".
			if (viewMode != ViewMode.ViewByPlan)
			{
				return AdaptiveAPI.ViewByAccountAttributeValue;
			}

			return AdaptiveAPI.ViewByPlanAttributeValue;
		}

		/// <summary>
		/// Occurs after telemetry tracking has completed.
		/// </summary>
		public event EventHandler<TrackTelemetryEventArgs> TrackTelemetryCompleted;

		public AdaptiveAPI()
		{
			this.telemetryQueue = new ActionQueue(new TelemetryExceptionHandler());
			// The factory is static, so each new AdaptiveAPI replaces it for later requests from
			// every instance.
			httpClientFactory = new HttpClientFactory();
		}

		/// <summary>
		/// Creates an instance of <see cref="IRestClient"/>
		/// </summary>
		/// <param name="endPoint">End point to submit a request to.</param>
		/// <param name="request">Request to submit.</param>
		/// <returns>Instance of <see cref="IRestClient"/></returns>
		public virtual IRestClient CreateRestClient(string endPoint, string request)
		{
			return new RestClient(endPoint, request);
		}

		/// <summary>
		/// Web the service request.
		/// </summary>
		/// <param name="endPoint">The end point.</param>
		/// <param name="request">The request.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="updateLastActive">if set to <c>true</c> [update last active].</param>
		/// <returns>An xml string.</returns>
		private string webServiceRequest(string endPoint, string request, int timeout = DefaultRequestTimeout, bool updateLastActive = true)
		{
			var client = this.CreateRestClient(endPoint, request);
			// CreateRestClient can be overridden to return null, which yields an empty response
			// and no activity update.
			if (client == null)
			{
				return string.Empty;
			}

			var result = client.MakeRequest(timeout);

			// Last-active time is updated only after MakeRequest returns.
			if (updateLastActive)
			{
				PlanningSessionData.Instance.SetLastActive();
			}

			return result;
		}

		/// <summary>
		/// Starts the telemetry queue.
		/// </summary>
		public void StartTelemetryQueue()
		{
			this.telemetryQueue.Start();
		}

		/// <summary>
		/// Stops and cancels the telemetry queue.
		/// </summary>
		public void StopTelemetryQueue()
		{
			this.telemetryQueue.Stop();
		}

		/// <summary>
		/// Retrieves the instances for the user credentials that are passed in.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="updateLastActive">Whether to update the session's last active time.</param>
		/// <returns>A list of instance.</returns>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
		/// <seealso cref="ElvaVio.Planning.Client.InstanceResponse"/>
		public IEnumerable<Instance> ExportInstances(IConnectionInfoProvider provider, bool updateLastActive)
		{
			var request = new InstanceRequest(
				true,
				true,
				"SHT",
				true,
				true)
			{
				CallerName = "EIP"
			};
			var response = this.Submit<InstanceResponse>(request, string.Empty, provider, updateLastActive);
			// A null response counts as failure as well.
			if (response?.Success != true)
			{
				// Failure returns null, not an empty sequence.
				return default(IEnumerable<Instance>);
			}

			return this.GetAvailableInstances(response.Output.Instances);
		}

		/// <summary>
		/// Parses the instances filtered for Planning instances and creates
		/// user friendly instances out of them for use in the UI. Used to filter content by username.
		/// </summary>
		/// <param name="instances">The instances.</param>
		/// <returns>Available instances.</returns>
		public IEnumerable<Instance> GetAvailableInstances(IEnumerable<ElvaVio.Planning.Client.Instance> instances)
		{
			return planningInstanceHelper.GetAvailableInstances(instances);
		}

		/// <summary>
		/// Exports the versions for the planning instance.
		/// </summary>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="provider">The provider.</param>
		/// <returns>A collection of versions.</returns>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
		public Collection<ElvaVio.Planning.Client.Version> ExportVersions(string instanceCode, IConnectionInfoProvider provider)
		{
			var request = new VersionRequest()
			{
				CallerName = "EIP"
			};

			var response = this.Submit<VersionResponse>(request, instanceCode, provider);

			return response?.Output?.Versions;
		}

		/// <summary>
		/// Exports the time periods for the planning instance.
		/// </summary>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="version">The version.</param>
		/// <returns>The time output holding the periods.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// provider
		///  Thrown when the specified provider is null.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
        public ElvaVio.Planning.Client.TimeOutput ExportTime(string instanceCode, IConnectionInfoProvider provider, ElvaVio.Planning.Client.Version version)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			// The version is passed as given, without a null check.
			var request = new TimeRequest(version)
			{
				CallerName = "EIP"
			};

			var response = this.Submit<TimeResponse>(request, instanceCode, provider);

			return response?.Output;
		}

		/// <summary>
		/// Add a row and it's parent to planning.
		/// </summary>
		/// <param name="sheet">The Sheet.</param>
		/// <param name="connectionInfo">The provider.</param>
		/// <param name="level">The level.</param>
		/// <param name="row">The row.</param>
		/// <returns>Response indicating the status of the save.</returns>
		public ExcelPlanningResponse AddRow(ISheet sheet, IConnectionInfoProvider connectionInfo, string level, string row)
		{
			// The account id and the new row label are both sent empty.
			return this.AddRow(sheet, connectionInfo, level, string.Empty, row, string.Empty);
		}

		/// <summary>
		/// Add a row to planning.
		/// </summary>
		/// <param name="sheet">The Sheet.</param>
		/// <param name="connectionInfo">The provider.</param>
		/// <param name="level">The level.</param>
		/// <param name="accountId">The account id.</param>
		/// <param name="row">The row.</param>
		/// <param name="newRowName">The name of the new account, attribute sheet row.</param>
		/// <returns>Response indicating the status of the save.</returns>
		internal ExcelPlanningResponse AddRow(ISheet sheet, IConnectionInfoProvider connectionInfo, string level, string accountId, string row, string newRowName)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			if (connectionInfo == null)
			{
				throw new ArgumentNullException(nameof(connectionInfo));
			}

			if (string.IsNullOrEmpty(row))
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(row));
			}

			if (string.IsNullOrEmpty(level))
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(level));
			}

			int sheetId;
			if (!int.TryParse(sheet.SheetId, NumberStyles.Any, CultureInfo.InvariantCulture, out sheetId))
			{
				throw new ArgumentException("A valid sheet id on the sheet is required to make this request.");
			}

			// The version id is only checked to be an integer; the original string is what gets
			// sent.
			if (!int.TryParse(sheet.VersionId, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
			{
				throw new ArgumentException("A valid version id on the sheet is required to make this request.");
			}

			int serialId;
			if (!int.TryParse(sheet.SerialId, NumberStyles.Any, CultureInfo.InvariantCulture, out serialId))
			{
				throw new ArgumentException("A valid sheet serial id on the sheet is required to make this request.");
			}

			// A missing or non-numeric account id is sent as int.MinValue, which the public
			// overload always does.
			var accountIdInt = int.TryParse(accountId, NumberStyles.Any, CultureInfo.InvariantCulture, out var temp) ? temp : int.MinValue;

			var request = new AddRowRequest(sheetId, sheet.VersionId, serialId, accountIdInt, AdaptiveAPI.ViewModeToClientViewMode(sheet.ViewByMode));

			// A non-numeric level passes the emptiness check above but adds no level filter.
			if (int.TryParse(level, NumberStyles.Any, CultureInfo.InvariantCulture, out var levelId))
			{
				request.AddLevel(levelId, true, false);
			}

			request.RequestJson.Arguments.Label = newRowName ?? string.Empty;
			// The row is added with the single cell value "1".
			request.RequestJson.AddCell(row, "1");
			return this.Submit(request, sheet.InstanceCode, connectionInfo);
		}

		/// <summary>
		/// Raises the <see cref="TrackTelemetryCompleted" /> event.
		/// </summary>
		/// <param name="correlationId">The correlation id used for logging.</param>
		/// <param name="success">True if the operation was successful.</param>
		/// <param name="message">Any message returned in the response.</param>
		/// <param name="exception">Any exception that occurred during tracking.</param>
		private void OnTrackTelemetryCompleted(Guid correlationId, bool success, string message, Exception exception)
		{
			this.TrackTelemetryCompleted?.Invoke(this, new TrackTelemetryEventArgs(correlationId, success, message, exception));
		}

		/// <summary>
		/// Submits the request.
		/// </summary>
		/// <typeparam name="TResponse">The type of response that the service returns.</typeparam>
		/// <param name="request">The request.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="credentialProvider">The credential provider.</param>
		/// <returns>
		/// The service response.
		/// </returns>
		protected virtual TResponse Submit<TResponse>(Request<TResponse> request, string instanceCode, IConnectionInfoProvider credentialProvider) where TResponse : Response
		{
			return this.Submit(request, instanceCode, credentialProvider, true);
		}

		/// <summary>
		/// Submits the request.
		/// </summary>
		/// <typeparam name="TResponse">The type of response that the service returns.</typeparam>
		/// <param name="request">The request.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="credentialProvider">The credential provider.</param>
		/// <param name="updateLastActive">if set to <c>true</c> [update last active].</param>
		/// <returns>
		/// The service response.
		/// </returns>
		protected virtual TResponse Submit<TResponse>(Request<TResponse> request, string instanceCode, IConnectionInfoProvider credentialProvider, bool updateLastActive) where TResponse : Response
		{
			return this.Submit<TResponse>(request, instanceCode, credentialProvider, updateLastActive, false);
		}

		/// <summary>
		/// Submits the request.
		/// </summary>
		/// <typeparam name="TResponse">The type of response that the service returns.</typeparam>
		/// <param name="request">The request.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="credentialProvider">The credential provider.</param>
		/// <param name="updateLastActive">if set to <c>true</c> [update last active].</param>
		/// <param name="submitCredentialInHeader">if set to <c>true</c> [submit credential in header].</param>
		/// <returns>
		/// The service response.
		/// </returns>
		protected virtual TResponse Submit<TResponse>(Request<TResponse> request, string instanceCode, IConnectionInfoProvider credentialProvider, bool updateLastActive, bool submitCredentialInHeader) where TResponse : Response
		{
			GeneralUtility.CheckNotNull(request, nameof(request));
			GeneralUtility.CheckNotNull(credentialProvider, nameof(credentialProvider));

			// The credential exists only for this one request and is disposed before the method
			// returns or throws.
			using (var credential = new Credential(credentialProvider.GetCredential(), new InstanceInfo(instanceCode)))
			{
				var response = request.Submit(
					credential,
					submitCredentialInHeader,
					credentialProvider.PlanningAPIUrl,
					AdaptiveAPI.DefaultRequestTimeout,
					AdaptiveAPI.httpClientFactory);

				// Last-active time is updated whenever the request returned without throwing,
				// including unsuccessful responses.
				if (updateLastActive)
				{
					PlanningSessionData.Instance.SetLastActive();
				}

				// A null response or a successful one is returned unchanged, so callers have to
				// handle null themselves.
				if (response == null || response.Success)
				{
					return response;
				}

				if (response.Messages == null)
				{
					return response;
				}

				// The first authentication, authorization or expired-password message throws. Any
				// other failure key is returned to the caller as an unsuccessful response.
				foreach (var message in response.Messages)
				{
					switch (message.Key)
					{
						case "error-authentication-failure":
						case "error-authorization-failure":
							throw new CredentialValidationException(message.Text);
						case "error-password-expired":
							throw new ExpiredPasswordException();
					}
				}

				return response;
			}
		}

		/// <summary>
		/// Exports the levels for the planning instance.
		/// </summary>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="versionId">The version id.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <returns>A collection of levels.</returns>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
		public Collection<Level> ExportLevels(string instanceCode, IConnectionInfoProvider provider, string versionId, int? sheetId)
		{
			// An empty or null version id is sent as Constants.InvalidId.
			var request = new LevelRequest()
			{
				CallerName = "EIP",
				Include = new LevelInclude()
				{
					VersionId = string.IsNullOrEmpty(versionId) ? Constants.InvalidId : versionId,
					IncludeAttributes = false,
					Uncategorized = true,
					IsInternalCallForDisplayName = true,
				}
			};

			// The sheet filter is added only when a sheet id is given.
			if (sheetId.HasValue)
			{
				request.Sheet = new LevelSheet() { SheetId = sheetId.Value };
			}

			var response = this.Submit<LevelResponse>(request, instanceCode, provider);

			return response?.Output?.Levels;
		}

		/// <summary>
		/// Exports the accounts for the sheet.
		/// </summary>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <returns>A collection of accounts.</returns>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
		public Collection<Account> ExportAccounts(string instanceCode, IConnectionInfoProvider provider, int sheetId)
		{
			var request = new AccountRequest()
			{
				CallerName = "EIP",
				Include = new AccountInclude()
				{
					IncludeAttributes = false,
				},
				Sheet = new AccountSheet() { Id = sheetId }
			};
			var response = this.Submit<AccountResponse>(request, instanceCode, provider);

			return response?.Output?.Accounts;
		}

		/// <summary>
		/// Exports the dimension values for the specified dimension.
		/// </summary>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="versionId">The version id.</param>
		/// <param name="dimensionId">The dimension id.</param>
		/// <param name="linkedAttributeIds">The linked attribute ids.</param>
		/// <returns>
		/// A collection of dimension values or null if there are none available.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">provider</exception>
		/// <exception cref="System.ArgumentException">linkedAttributeIds</exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
		/// <seealso cref="ElvaVio.Planning.Client.DimensionValue"/>
		public ICollection<ElvaVio.Planning.Client.DimensionValue> ExportDimensions(string instanceCode, IConnectionInfoProvider provider, int sheetId, int versionId, int dimensionId, IEnumerable<int> linkedAttributeIds)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			// At least one linked attribute id is required.
			if (linkedAttributeIds.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty", nameof(linkedAttributeIds));
			}

			// The ids are copied into a new list, so later changes to the caller's sequence do not
			// affect the request.
			var request = new DimensionRequest(
				new DimensionOptions(new Collection<int>(linkedAttributeIds.ToList()))
				{
					DimensionId = dimensionId,
					SheetId = sheetId,
					IncludeFilter = true
				})
			{
				CallerName = "EIP",
				IncludeAttributes = true,
				VersionId = Convert.ToString(versionId, CultureInfo.InvariantCulture),
				Uncategorized = true
			};

			var response = this.Submit<DimensionResponse>(request, instanceCode, provider);

			return response?.Output?.DimensionValues;
		}

		/// <summary>
		/// Exports the secured dimensions.
		/// </summary>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="filterBy">Filters by (all attributes or only customSecured attributes).</param>
		/// <param name="provider">The provider.</param>
		/// <returns>
		/// A collection of secured dimensions or null if there are none available.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">provider</exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
		/// <see cref="ElvaVio.Planning.Client.SecuredDimension"/>
        public ICollection<ElvaVio.Planning.Client.SecuredDimension> ExportSecuredDimensions(string instanceCode, ElvaVio.Planning.Client.SecuredDimensionsFilterByType filterBy, IConnectionInfoProvider provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

            var request = new ElvaVio.Planning.Client.SecuredDimensionsRequest()
			{
				CallerName = "EIP",
                Options = new ElvaVio.Planning.Client.SecuredDimensionOptions(filterBy)
			};

            var response = this.Submit<ElvaVio.Planning.Client.SecuredDimensionsResponse>(request, instanceCode, provider);

			return response?.Output?.SecuredDimensions;
		}

		/// <summary>
		/// Retrieves a dictionary of legacy time ids mapped to their readable name. Ex FY20Q1 would be 101
		/// </summary>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="provider">The provider.</param>
		/// <returns>Null if the customer has a custom calendar; otherwise a dictionary.</returns>
		public Dictionary<string, int> GetLegacyTimeMap(string instanceCode, IConnectionInfoProvider provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			var activeRequest = new TimeRequest()
			{
				CallerName = "EIP",
			};

			var timeResponse = this.Submit<TimeResponse>(activeRequest, instanceCode, provider);

			// Null is returned when there is no output or the calendar is custom.
			if (timeResponse?.Output == null || timeResponse.Output.IsCustomCalendar)
			{
				return null;
			}

			var mapping = new Dictionary<string, int>();
			CollectLegacyMap(timeResponse.Output.Periods, mapping);
			return mapping;
		}

		/// <summary>
		/// Tracks client telemetry.
		/// </summary>
		/// <param name="telemetryRequest">The telemetry request.</param>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="credentialProvider">The credential provider.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="telemetryRequest"/> cannot be null.</exception>
		/// <exception cref="ArgumentException">The <paramref name="instanceCode"/> cannot be null or empty.</exception>
		/// <exception cref="ArgumentNullException">The <paramref name="credentialProvider"/> cannot be null.</exception>
		[SuppressMessage("Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Policy requires telemetry to never break the app.")]
		public void TrackTelemetry(TelemetryRequest telemetryRequest, string instanceCode, IConnectionInfoProvider credentialProvider)
		{
			if (telemetryRequest == null)
			{
				throw new ArgumentNullException(nameof(telemetryRequest));
			}

			if (string.IsNullOrEmpty(instanceCode))
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(instanceCode));
			}

			if (credentialProvider == null)
			{
				throw new ArgumentNullException(nameof(credentialProvider));
			}

			var success = false;
			string message = null;
			Exception exception = null;
			// A missing or unparsable correlation id is reported as Guid.Empty in the completion
			// event.
			if (!Guid.TryParse(telemetryRequest.CorrelationId, out var correlationId))
			{
				correlationId = Guid.Empty;
			}

			// This changes the caller's request object so that it is posted to the telemetry path.
			telemetryRequest.UriPathOverride = TelemetryUriPathOverride;

			// The submission runs later on the telemetry queue, and this method returns before it
			// completes. success, message and exception belong to this call and are filled in by
			// the queued work.
			this.telemetryQueue.Enqueue(() => { Submit(telemetryRequest); });

			void Submit(TelemetryRequest request)
			{
				try
				{
					// Telemetry is not counted as user activity, and the credential is sent in the
					// header.
					var response = this.Submit(request, instanceCode, credentialProvider, false, true);
					success = response.Success;
					message = response.Messages?.FirstOrDefault()?.Text;
				}
				catch (PlanningAuthenticationException authenticationException)
				{
					exception = authenticationException;
				}
				catch (PlanningAuthorizationException authorizationException)
				{
					exception = authorizationException;
				}
				catch (PlanningVersionException versionException)
				{
					exception = versionException;
				}
				catch (PlanningClientException clientException) when (clientException.Message == "office-connect-failed-authentication")
				{
					exception = clientException;
				}
				catch (PlanningClientException clientException)
				{
					exception = clientException;
				}
				catch (WebException webException)
				{
					exception = webException;
				}
				catch (AggregateException aggregateException) when (aggregateException.Flatten().InnerException is WebException wex)
				{
					exception = wex;
				}
				finally
				{
					// The completion event is raised on every run, including for exceptions not
					// listed above. In that case exception is still null and success is false.
					this.OnTrackTelemetryCompleted(correlationId, success, message, exception);
				}

				// Caught exceptions are logged and rethrown out of the queued action only after
				// the event has been raised.
				if (exception != null)
				{
					Logger.LogException(exception);
					throw exception;
				}
			}
		}

		/// <summary>
		/// Collects all the time periods and their legacy planning ids into a single dictionary.
		/// </summary>
		/// <param name="periods">List of top level periods from a <see cref="TimeRequest"/>.</param>
		/// <param name="legacyMap">Dictionary to collect all subperiods and periods for a given calendar.</param>
		private static void CollectLegacyMap(Collection<Period> periods, Dictionary<string, int> legacyMap)
		{
			// The top-level periods must not be null; nested lists are checked before recursing.
			foreach (var period in periods)
			{
				// Dictionary.Add throws on a repeated LegacySheetTimeId, so legacy ids must be
				// unique across all nesting levels. Parents are added before their children.
				legacyMap.Add(period.LegacySheetTimeId, period.Id.ParseAsInt());
				if (!period.Periods.IsNullOrEmpty())
				{
					CollectLegacyMap(period.Periods, legacyMap);
				}
			}
		}

		/// <summary>
		/// Gets the call string.
		/// </summary>
		/// <param name="call">The call.</param>
		private static string GetCallString(Call call)
		{
			var serializer = new XmlSerializer(typeof(Call));
			using (var writer = new Utf8StringWriter())
			{
				serializer.Serialize(writer, call);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Gets the start URI.
		/// </summary>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="cellExplorerParameters">The cell a explorer parameters.</param>
		/// <returns>
		/// The url.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">provider</exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
		public string CellExplorerUrl(string instanceCode, IConnectionInfoProvider provider, CellExplorerParams cellExplorerParameters)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			// An empty string is returned after any logged error, or when the response has no url
			// text.
			var uri = string.Empty;
			try
			{
				string cultureString = CultureInfo.CurrentCulture.ToString();

				Params paramsXml = new Params(cellExplorerParameters, cultureString);
				string errorMessage = string.Empty;
				// A CredentialValidationException is not caught here and reaches the caller.
				var responseXml = TrySubmitRequest(creds =>
				{
					var call = new Call(
					   "getCellExplorerUrl",
					   "EIP",
					   creds,
					   "0",
					   false,
					   instanceCode,
					   "0",
					   string.Empty,
					   false,
					   cellExplorerParameters.VersionId,
					   false,
					   string.Empty,
					   true,
					   false,
					   null,
					   cellExplorerParameters.Dimensions,
					   paramsXml);

					return GetCallString(call);
				}, provider, out errorMessage);
				if (string.IsNullOrWhiteSpace(errorMessage))
				{
					var xml = new XmlDocument();
					xml.LoadXml(responseXml);
					var selectSingleNode = xml.SelectSingleNode("response/output/url");
					// The URL is taken from the text of the url node's first child.
					if (selectSingleNode?.ChildNodes[0] != null)
					{
						uri = selectSingleNode.ChildNodes[0].InnerText;
					}
				}
				else
				{
					Logger.WriteError("An error occurred while retrieving a Cell Explorer link from Planning: {0}", errorMessage);
				}
			}
			catch (PlanningClientException clientException)
			{
				Logger.LogException(clientException);
			}

			return uri;
		}

		/// <summary>
		/// Gets the row details Uri.
		/// </summary>
		/// <param name="instanceCode">The instance code for the Planning API request.</param>
		/// <param name="provider">The connection info provider for the Planning API request.</param>
		/// <param name="rowDetailsParameters">The row details parameters for the Planning API request.</param>
		/// <exception cref="ArgumentNullException">Thrown if the connection info provider is null.</exception>
		/// <returns>The result of the GetUrl operation.</returns>
		public GetUrlResult GetRowDetailsUri(string instanceCode, IConnectionInfoProvider provider, RowDetailsParameters rowDetailsParameters)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			var request = new RowDetailsRequest(rowDetailsParameters) { CallerName = "EIP" };
			var response = this.Submit(request, instanceCode, provider);

			var getUrlResult = new GetUrlResult();
			if (response == null)
			{
				return getUrlResult;
			}

			getUrlResult.Success = response.Success;
			getUrlResult.Uri = response.Output?.Uri;

			// Only the first message is examined, even on a successful response.
			var message = response.Messages?.FirstOrDefault();
			if (message == null)
			{
				return getUrlResult;
			}

			switch (message.Key)
			{
				// This key gets a user-facing message. Every other key is only logged and leaves
				// Message null.
				case "Invalid-argument":
					getUrlResult.Message = Strings.RowDetailsInvalidElementMessage;
					break;
				default:
					string prefix = FormattableString.Invariant($"{message.Key} error was returned attempting to get the row details URL. Error: {message.Text}");
					Logger.WriteError(prefix);
					break;
			}

			return getUrlResult;
		}

		/// <summary>
		/// Gets the sheet filters Uri.
		/// </summary>
		/// <param name="instanceCode">The instance code for the Planning API request.</param>
		/// <param name="provider">The connection info provider for the Planning API request.</param>
		/// <param name="sheetFiltersParameters">The sheet filters parameters for the Planning API request.</param>
		/// <exception cref="ArgumentNullException">Thrown if the connection info provider is null.</exception>
		/// <exception cref="ArgumentNullException">Thrown if the sheet filter parameters is null.</exception>
		/// <returns>The result of the GetUrl operation.</returns>
		public GetUrlResult GetSheetFiltersUri(string instanceCode, IConnectionInfoProvider provider, SheetFiltersParameters sheetFiltersParameters)
		{
			if (string.IsNullOrEmpty(instanceCode))
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(instanceCode));
			}

			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			if (sheetFiltersParameters == null)
			{
				throw new ArgumentNullException(nameof(sheetFiltersParameters));
			}

			var request = new SheetFiltersRequest(sheetFiltersParameters) { CallerName = "EIP" };
			var response = this.Submit(request, instanceCode, provider);

			var getUrlResult = new GetUrlResult();
			if (response == null)
			{
				return getUrlResult;
			}

			getUrlResult.Success = response.Success;
			getUrlResult.Uri = response.Output?.Uri;

			var message = response.Messages?.FirstOrDefault();
			if (message == null)
			{
				return getUrlResult;
			}

			// Any first message is logged, and the result's Message is never set.
			string prefix = FormattableString.Invariant($"{message.Key} error was returned attempting to get the sheet filters URL. Error: {message.Text}");
			Logger.WriteError(prefix);

			return getUrlResult;
		}

		/// <summary>
		/// Exports the sheets.
		/// </summary>
		/// <param name="instanceCode">The planning instance code.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="sheetRequestType">Type of the sheet request.</param>
		/// <param name="version">The version.</param>
		/// <param name="level">The level.</param>
		/// <returns>A collection of sheets or null if there are none available.</returns>
		/// <exception cref="System.ArgumentNullException">provider</exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">
		///  Thrown if invalid credentials.
		/// </exception>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"></exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.WebServiceRequestException"/>
		public Collection<ElvaVio.Planning.Client.ExportPlanningSheets.Sheet> ExportSheets(string instanceCode, IConnectionInfoProvider provider, SheetRequestType sheetRequestType, string version, string level)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			// A level of "0" means no sheets: a standard error is shown and null is returned. A
			// null level is not "0" and goes on to parsing.
			if (level != "0")
			{
				int levelId = ParsingHelper.Parse<int>(level);
				int versionId = ParsingHelper.Parse<int>(version);
				var request = new ElvaVio.Planning.Client.ExportPlanningSheets.SheetRequest(sheetRequestType, versionId, levelId)
				{
					CallerName = "EIP"
				};

				var response = this.Submit<ElvaVio.Planning.Client.ExportPlanningSheets.SheetResponse>(request, instanceCode, provider);

				return response?.Output?.Sheets;
			}

			Utilities.standardErrorMsg(Strings.NoSheetsAvailableError);
			return null;
		}

		/// <summary>
		/// Invalidates the credential on the server by submitting the logout request in the background.
		/// </summary>
		/// <param name="logoutRequest">The logout request.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="connectionInfoProvider">The connection info provider.</param>
		public void InvalidateCredential(Request<JsonResponse> logoutRequest, string instanceCode, IConnectionInfoProvider connectionInfoProvider)
		{
			Throw.IfNull(logoutRequest, nameof(logoutRequest));
			Throw.IfNullOrWhiteSpace(instanceCode, nameof(instanceCode));
			Throw.IfNull(connectionInfoProvider, nameof(connectionInfoProvider));

			// The credential is read on the calling thread, before the background task starts.
			var connection = connectionInfoProvider.GetCredential();

			try
			{
#pragma warning disable CS4014 // Since this call is not awaited, execution of the current method continues before the call is completed
				// This changes the caller's request object so that it is posted to the logout
				// path.
				logoutRequest.UriPathOverride = InvalidateCredentialUriPathOverride;
				// Fire and forget: the method returns before the logout is sent, and exceptions
				// inside the task are not seen by the catch below.
				_ = Task.Run(() =>
				{
					using (var credential = new Credential(connection, new InstanceInfo(instanceCode)))
					{
						logoutRequest.Submit(credential, false, connectionInfoProvider.PlanningAPIUrl, DefaultRequestTimeout, httpClientFactory);
					}
				});
#pragma warning restore CS4014 // Since this call is not awaited, execution of the current method continues before the call is completed
			}
			catch (Exception ex) when (ExceptionFilter.HandleException(ex))
			{
				Logger.LogExceptionVerbose(ex, "An error occurred during invalidation of credential.");
			}
		}

		/// <summary>
		/// Gets the dimensions.
		/// </summary>
		/// <param name="activeSheet">The active sheet.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="version">The version.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="serial">The serial.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="levelId">The level.</param>
		/// <param name="useOnlyLevel">The use only level.</param>
		/// <param name="accountId">The start Account.</param>
		/// <param name="viewMode">The View By mode.</param>
		/// <param name="viewState">The view state filters to be passed in the request.</param>
		/// <param name="resetViewState">A value indicating whether the API should return the defaults for the view state.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <returns>A string containing the contents of the response.</returns>
		/// <exception cref="System.ArgumentNullException">provider</exception>
		[SuppressMessage("Architecture", "CA2208", Justification = "ArgumentNullException is intended for sheet")]
		public string GetDimensions(ISheet activeSheet, string instanceCode, string version, IConnectionInfoProvider provider, int serial, string sheetId, string levelId, string useOnlyLevel, string accountId, ViewMode viewMode, ViewState viewState, bool resetViewState, out string errorMessage)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			if (activeSheet == null)
			{
				throw new ArgumentNullException(nameof(activeSheet));
			}

			string payload = null;
			errorMessage = null;
			// This text is inserted as written into the sheet element, as an attribute, through
			// slot {5}.
			string resetToDefaulttring = "resetToDefault=\"false\"";
			if (resetViewState)
			{
				resetToDefaulttring = "resetToDefault=\"true\"";
			}

			// If any of the three is null, no request is sent. A standard error is shown, and null
			// is returned with errorMessage left null.
			if (levelId != null && version != null && instanceCode != null)
			{
				var output = this.TrySubmitRequest(
					creds =>
					{
						var viewStateString = string.Empty;
						if (activeSheet.CubeViewState != null)
						{
							viewStateString = activeSheet.CubeViewState.ToXml(viewState);
						}

						// The credential XML and view-state XML are concatenated into the format
						// string itself, so string.Format treats any brace in them as a format
						// item. They must not contain "{" or "}".
						string callFormat = "<?xml version='1.0' encoding='UTF-8'?><call method=\"excelPlanning\" callerName=\"EIP\">"
							+ AdaptiveAPI.GetCredentialXml(creds, instanceCode)
							+ "<version id=\"{0}\" isDefault=\"false\"/><sheet id=\"{1}\" serial=\"{2}\" requesttype=\"{3}\" useOnlyLevel=\"{4}\" {5} accountid=\"{6}\" viewmode=\"{7}\" usewebsheetapi=\"true\"  />"
							+ "<format useInternalCodes=\"true\" includeUnmappedItems=\"false\"/><filters><levels><level id=\"{8}\" isRollup=\"true\" includeDescendants=\"false\"/></levels></filters>"
							+ viewStateString
							+ "</call>";
						// Only the level id is HTML-encoded before going into its attribute; the
						// other slots are inserted as given.
						var encodedLevelId = HttpUtility.HtmlEncode(levelId);
						var viewModeValue = AdaptiveAPI.GetViewModeAttributeValue(viewMode);

						return string.Format(
							CultureInfo.InvariantCulture,
							callFormat,
							version,
							sheetId,
							serial,
							RequestType.GetSheetStructure.ToXmlString(),
							useOnlyLevel,
							resetToDefaulttring,
							accountId,
							viewModeValue,
							encodedLevelId);
					},
					provider,
					out errorMessage);
				// On a service error the payload is dropped, and errorMessage carries the reason.
				if (string.IsNullOrEmpty(errorMessage))
				{
					payload = output;
				}
			}
			else
			{
				Utilities.standardErrorMsg(Strings.CannotLoadDimensions);
			}

			return payload;
		}

		/// <summary>
		/// Loads the sheet.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="response">The response.</param>
		/// <exception cref="ArgumentNullException">Thrown if sheet is null.</exception>
		/// <exception cref="ArgumentNullException">Thrown if response is null.</exception>
		public static void LoadCubeSheetInfo(ISheet sheet, ExcelPlanningResponse response)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			if (response == null)
			{
				throw new ArgumentNullException(nameof(response));
			}

			// response.Sheet, its ViewState and its ViewStateInfo must be present, because they
			// are dereferenced without checks.
			sheet.cubeMetaDataModel = CubeSheetBeans.CubeMetaDataModel.GetCubeMetadataModel(response.Sheet.CubeDimensions);

			// The old wrapper is cleared before it is replaced.
			sheet.CubeViewState?.Clear();
			sheet.CubeViewState = new CubeViewStateWrapper(response.Sheet.ViewState.ViewStateInfo.CubeDimensions);
		}

		/// <summary>
		/// Makes a call to the ExcelPlanning to get the sheet structure and data.
		/// </summary>
		/// <param name="activeSheet">The active sheet.</param>
		/// <param name="version">The version.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="serial">The serial.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="levelId">The level.</param>
		/// <param name="useOnlyLevel">if set to <c>true</c> [use only level].</param>
		/// <param name="switchedSheets">if set to <c>true</c> [switched sheets].</param>
		/// <param name="accountId">The account.</param>
		/// <param name="viewMode">The view mode.</param>
		/// <param name="viewState">The view state.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <param name="accountRows">The account rows.</param>
		/// <param name="sheetData">The sheet data.</param>
		/// <param name="sheetStructure">The sheet structure.</param>
		/// <returns>
		/// The sheet or null if the sheet could not be created.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">version</exception>
		/// <exception cref="System.ArgumentNullException">provider</exception>
		/// <exception cref="System.ArgumentNullException">activeSheet</exception>
		/// <exception cref="System.ArgumentException">
		/// The sheet id cannot be null or empty.
		///  or
		/// The level id cannot be null or empty. - levelId
		/// </exception>
		/// <exception cref="System.ArgumentException">The level id must be an integer.</exception>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.SheetBeans.SheetBean"/>
		[SuppressMessage("Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Port from old code; out parameters.")]
		public SheetBeans.SheetBean ExcelPlanning(ISheet activeSheet, ElvaVio.Planning.Client.Version version, IConnectionInfoProvider provider, int serial, string sheetId, string levelId, bool useOnlyLevel, bool switchedSheets, string accountId, ViewMode viewMode, ViewState viewState, out string errorMessage, out AccountTree accountRows, out ExcelPlanningResponse sheetData, out ExcelPlanningResponse sheetStructure)
		{
			if (version == null)
			{
				throw new ArgumentNullException(nameof(version));
			}

			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			if (activeSheet == null)
			{
				throw new ArgumentNullException(nameof(activeSheet));
			}

			if (string.IsNullOrEmpty(sheetId))
			{
				throw new System.ArgumentException("The sheet id cannot be null or empty.");
			}

			if (string.IsNullOrEmpty(levelId))
			{
				throw new ArgumentException("The level id cannot be null or empty.", nameof(levelId));
			}

			// These ids are parsed with the current culture, unlike the invariant parsing in
			// AddRow.
			if (!int.TryParse(sheetId, out int sheetIdInt))
			{
				throw new ArgumentException("The sheet id must be an integer.");
			}

			if (!int.TryParse(levelId, out int levelIdInt))
			{
				throw new ArgumentException("The level id must be an integer.");
			}
			
			accountRows = null;
			errorMessage = null;
			sheetData = null;
			sheetStructure = null;

			ViewState requestViewState = null;
			var sheet = new ElvaVio.Planning.Client.ExcelPlanning.Sheet(sheetIdInt, GetViewByMode(viewMode))
			{
				Serial = serial,
				UseWebSheetApi = true,
				UseOnlyLevel = useOnlyLevel
			};

			if (int.TryParse(accountId, out int accountIdInt))
			{
				sheet.AccountId = accountIdInt;
			}

			// After a sheet switch no view state is sent, so the previous sheet's filters do not
			// carry over to the new one.
			if (!switchedSheets)
			{
				// The sheet's display options (time range, version comparison) go with every sheet type.
				requestViewState = viewState;
			}

			if (activeSheet != null && activeSheet.PlanningSheetType == APSheetType.Cube && activeSheet.CubeViewState != null)
			{
				if (!switchedSheets)
				{
					// For cube sheets this edits the caller's viewState object in place, replacing
					// its cube dimensions with those of the sheet's CubeViewState. A new ViewState
					// is built only when none was passed.
					requestViewState = viewState ?? new ViewState() { ViewStateInfo = new ViewStateInfo() };
					requestViewState.ViewStateInfo.CubeDimensions = activeSheet.CubeViewState.CreateViewStateCubeDimensions();
					ElvaVio.Planning.Client.ExcelPlanning.Calendar sheetCalendar = requestViewState.ViewStateInfo.Time?.Calendar;
					// The time selection is applied only when the view state already carries a
					// calendar.
					if (sheetCalendar != null && !string.IsNullOrEmpty(activeSheet.CubeViewState.TimeSelection))
					{
						sheetCalendar.SetTimeDimension(activeSheet.CubeViewState.TimeSelection);
					}
				}

				// The flag is only ever set to true here; otherwise it keeps whatever the Sheet
				// was constructed with.
				if (activeSheet.CubeViewState.ShouldResetToDefault)
				{
					sheet.ResetToDefault = true;
				}
			}

			// The cap of 500000 cells is sent only for modeled sheets.
			if (activeSheet != null && activeSheet.PlanningSheetType == APSheetType.Modeled)
			{
				sheet.MaximumAllowedCells = AdaptiveAPI.MaximumAllowedCells;
			}

			// The structure is requested first. Data is requested only after the structure came
			// back without error and has been applied to the sheet.
			sheetStructure = this.LoadSheetRequest(
					provider,
					activeSheet.InstanceCode,
					version,
					sheet,
					levelIdInt,
					requestViewState,
					RequestType.GetSheetStructure);
			errorMessage = Utilities.CheckResponseForError(sheetStructure);
			if (!string.IsNullOrEmpty(errorMessage))
			{
				// On a structure error only the view state is fetched, and that response replaces
				// sheetStructure. Null is returned with errorMessage set.
				sheetStructure = this.TryLoadViewState(activeSheet, version, provider, levelIdInt, requestViewState, sheet);
				return null;
			}

			activeSheet.LoadSheetStructureInfo(sheetStructure.Sheet);

			sheetData = this.LoadSheetRequest(
					provider,
					activeSheet.InstanceCode,
					version,
					sheet,
					levelIdInt,
					requestViewState,
					RequestType.GetSheetData);
			errorMessage = Utilities.CheckResponseForError(sheetData);
			if (!string.IsNullOrEmpty(errorMessage))
			{
				return null;
			}

			// Saves and AddRow read SerialId later, so it takes the grid serial from the data
			// response.
			activeSheet.SerialId = sheetData.Sheet.GridSerial.ToString(CultureInfo.InvariantCulture);

			SheetBeans.SheetBean sheetBean = SheetBeans.SheetBean.Load(
				sheetStructure,
				sheetData,
				activeSheet.PlanningSheetType,
				levelId,
				version,
				null,
				out errorMessage,
				out accountRows);

			// If the bean or the account tree is missing and there is no message, a generic
			// message is set and sheetData is dropped. When SheetBean.Load gave its own message,
			// sheetData is kept.
			if (sheetBean == null || accountRows == null)
			{
				if (string.IsNullOrEmpty(errorMessage))
				{
					errorMessage = "Could not load Sheet or Sheet is empty. ";
					sheetData = null;
				}
			}

            return sheetBean;

			// Unknown modes map to Default here, whereas ViewModeToClientViewMode maps them to
			// ViewByAccount.
			ElvaVio.Planning.Client.ExcelPlanning.ViewByMode GetViewByMode(ViewMode viewModeEnum)
			{
				switch (viewModeEnum)
				{
					case ViewMode.ViewByAccount:
						return ElvaVio.Planning.Client.ExcelPlanning.ViewByMode.ViewByAccount;
					case ViewMode.ViewByPlan:
						return ElvaVio.Planning.Client.ExcelPlanning.ViewByMode.ViewByPlan;
					default:
						return ElvaVio.Planning.Client.ExcelPlanning.ViewByMode.Default;
				}
			}
		}

		private ExcelPlanningResponse TryLoadViewState(ISheet activeSheet, ElvaVio.Planning.Client.Version version, IConnectionInfoProvider provider, int levelIdInt, ViewState requestViewState, ElvaVio.Planning.Client.ExcelPlanning.Sheet sheet)
		{
			var viewStateResponse = this.LoadSheetRequest(
					provider,
					activeSheet.InstanceCode,
					version,
					sheet,
					levelIdInt,
					requestViewState,
					RequestType.GetSheetViewState);
			// On success the structure info is reloaded, and for cube sheets the cube metadata and
			// view state too. Otherwise the sheet's ViewState is cleared.
			if (viewStateResponse?.Success == true && viewStateResponse.Sheet != null)
			{
				activeSheet.LoadSheetStructureInfo(viewStateResponse.Sheet);
				if (activeSheet.PlanningSheetType == APSheetType.Cube)
				{
					AdaptiveAPI.LoadCubeSheetInfo(activeSheet, viewStateResponse);
				}
			}
			else
			{
				activeSheet.ViewState = null;
			}

			return viewStateResponse;
		}

		/// <summary>
		/// Makes a call to the ExcelPlanning to load the sheet structure, data or view state.
		/// </summary>
		/// <param name="connectionInfo">The connection info provider.</param>
		/// <param name="instanceCode">The instance code string.</param>
		/// <param name="version">The version.</param>
		/// <param name="sheet">The sheet.</param>
		/// <param name="levelId">The level id.</param>
		/// <param name="requestViewState">The view state to send with the request.</param>
		/// <param name="requestType">The request type.</param>
		/// <returns>
		/// The ExcelPlanning response, or null for an unsupported request type.
		/// </returns>
		/// <seealso cref="ElvaVio.Planning.Client.ExcelPlanning.ExcelPlanningResponse"/>
		public ExcelPlanningResponse LoadSheetRequest(IConnectionInfoProvider connectionInfo, string instanceCode, ElvaVio.Planning.Client.Version version, ElvaVio.Planning.Client.ExcelPlanning.Sheet sheet, int levelId, ViewState requestViewState, RequestType requestType)
		{
			ExcelPlanningRequest<ExcelPlanningResponse> request;

			switch (requestType)
			{
				case RequestType.GetSheetStructure:
					request = new LoadSheetStructureRequest(version, sheet);
					break;
				case RequestType.GetSheetData:
					request = new LoadSheetDataRequest(version, sheet);
					break;
				case RequestType.GetSheetViewState:
					request = new LoadSheetViewStateRequest(version, sheet);
					break;
				default:
					// Unsupported request types return null without sending anything.
					return null;
			}

			request.AddLevel(levelId, true, false);

			// A null view state leaves the request's own value in place.
			if (requestViewState != null)
			{
				request.ViewState = requestViewState;
			}

			return this.Submit(request, instanceCode, connectionInfo);
		}

		/// <summary>
		/// Gets the credential XML.
		/// </summary>
		/// <param name="credential">The credential.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <returns>
		/// The XML string.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">credential</exception>
		/// <seealso cref="ElvaVio.Connection.ICredential"/>
		private static string GetCredentialXml(ElvaVio.Connection.ICredential credential, string instanceCode)
		{
			using (Credential planningCredential = new Credential(credential, new InstanceInfo(instanceCode)))
			{
				var ser = new XmlSerializer(typeof(Credential));
				using (var writer = new Utf8StringWriter())
				{
					XmlWriterSettings settings = new XmlWriterSettings();
					// The declaration is omitted because the fragment is embedded in a call
					// element whose document already has one.
					settings.OmitXmlDeclaration = true;
					using (XmlWriter xmloutput = XmlWriter.Create(writer, settings))
					{
						ser.Serialize(xmloutput, planningCredential);
						return writer.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Submits changed values to the planning api.
		/// </summary>
		/// <param name="versionId">The version id.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="serial">The serial number.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="levelId">The level.</param>
		/// <param name="accountId">The start Account.</param>
		/// <param name="viewMode">The View By mode.</param>
		/// <param name="cells">The cells.</param>
		/// <returns>
		/// A response object from the call.
		/// </returns>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.ArgumentException"></exception>
		public CellValueUpdateResponse CsvUpdate(string versionId, IConnectionInfoProvider provider, string serial, string instanceCode, string sheetId, string levelId, string accountId, ViewMode viewMode, IEnumerable<Cell> cells)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			if (cells == null || !cells.Any())
			{
				throw new ArgumentException("Value cannot be null and must contain at least one cell.", nameof(cells));
			}

			CellValueUpdateResponse responseObject = null;
			string errorMessage = null;

			var request = new
			{
				action = "cvUpdate",
				version = 0,
				cells
			};

			// With DefaultValueHandling.Ignore, version = 0 equals its default and is left out of
			// the JSON, as are any cell members at their default values.
			string json = JsonConvert.SerializeObject(request, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings()
			{
				DefaultValueHandling = DefaultValueHandling.Ignore
			});

			string output = null;
			try
			{
				output = this.TrySubmitRequest(
					creds =>
					AdaptiveAPI.CreateApiRequestXml(
						creds,
						instanceCode,
						versionId,
						sheetId,
						serial,
						RequestType.SetSheetData.ToXmlString(),
						accountId,
						viewMode,
						json,
						levelId),
					provider,
					out errorMessage);
			}
			catch (ApplicationException ex)
			{
				Logger.LogException(ex);

				errorMessage = ex.Message;
			}

			// On failure only null is returned; the error text does not reach the caller.
			if (string.IsNullOrEmpty(errorMessage))
			{
				responseObject = new CellValueUpdateResponse(output);
			}

			return responseObject;
		}

		/// <summary>
		/// Gets a formula value for a given cell.
		/// </summary>
		/// <param name="versionId">The version id.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="serial">The serial number.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="levelId">The level id.</param>
		/// <param name="accountId">The start Account.</param>
		/// <param name="viewMode">The View By mode.</param>
		/// <param name="cells">The cells.</param>
		/// <returns>
		/// The formula value, or the error message if the request failed.
		/// </returns>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.ArgumentException"></exception>
		public string GetFormulaValue(string versionId, IConnectionInfoProvider provider, string serial, string instanceCode, string sheetId, string levelId, string accountId, ViewMode viewMode, IEnumerable<Cell> cells)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}
			else if (cells == null || cells.Count() != 1)
			{
				throw new ArgumentException("Value cannot be null and must contain exactly one cell.", nameof(cells));
			}

			if (!int.TryParse(versionId, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
			{
				throw new ArgumentException("A valid version id is required to make this request.");
			}
			if (!int.TryParse(serial, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
			{
				throw new ArgumentException("A valid sheet serial id is required to make this request.");
			}
			if (string.IsNullOrEmpty(instanceCode))
			{
				throw new ArgumentException("A valid instance code is required to make this request.");
			}
			if (!int.TryParse(sheetId, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
			{
				throw new ArgumentException("A valid sheet id is required to make this request.");
			}

			string errorMessage = null;

			var request = new
			{
				action = "formulaAccess",
				version = 0,
				cells
			};

			// As in CsvUpdate, version = 0 is left out of the JSON by DefaultValueHandling.Ignore.
			string json = JsonConvert.SerializeObject(request, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings()
			{
				DefaultValueHandling = DefaultValueHandling.Ignore
			});

			string output = null;
			try
			{
				output = this.TrySubmitRequest(
					 creds =>
					 AdaptiveAPI.CreateApiRequestXml(
						creds,
						instanceCode,
						versionId,
						sheetId,
						serial,
						RequestType.SetSheetData.ToXmlString(),
						accountId,
						viewMode,
						json,
						levelId),
					provider,
					out errorMessage);
			}
			catch (ApplicationException ex)
			{
				Logger.LogException(ex);
				errorMessage = ex.Message;
			}

			if (string.IsNullOrEmpty(errorMessage))
			{
				FormulaAccessResponse responseObject = new FormulaAccessResponse(output);
				return responseObject?.Results?.FirstOrDefault();
			}

			return errorMessage;
		}

		/// <summary>
		/// Splits the rows.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="serial">The serial.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="level">The level.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <param name="finalValue">The final value.</param>
		/// <param name="blankValue">if set to <c>true</c> [blank value].</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A Planning split row response.
		/// </returns>
		/// <exception cref="ArgumentNullException">provider</exception>
		/// <exception cref="ArgumentNullException">column</exception>
		public SheetBeans.SplitRow SplitRows(string version, IConnectionInfoProvider provider, string serial, string instanceCode, string sheetId, string level, out string errorMessage, string row, string column, string finalValue, bool blankValue, double value)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			if (column == null)
			{
				throw new ArgumentNullException(nameof(column));
			}

			SheetBeans.SplitRow splitRow = null;
			errorMessage = null;
			object par = null;
			// The value sent is blank when requested. Otherwise it is text from finalValue when
			// the column id starts with "dr" (ordinal comparison), and the numeric value for any
			// other column.
			if (blankValue)
			{
				par = new
				{
					blank = true
				};
			}
			else if (!column.StartsWith("dr", StringComparison.Ordinal))
			{
				par = new
				{
					number = value
				};
			}
			else
			{
				par = new
				{
					text = finalValue
				};
			}

			var valueObj = new
			{
				slotId = new
				{
					rowId = row,
					columnId = column
				},
				value = par
			};

			object[] parameters = { valueObj };
			object[] returnParameters = { new
										  {
											  returnFilters = string.Empty
										  } };

			var arguments = new
			{
				action = "splitRow",
				version = 0,
				parameters,
				returnValue = returnParameters[0]
			};
			// This uses default serializer settings, so version 0 is included here, unlike in
			// CsvUpdate.
			string json = JsonConvert.SerializeObject(arguments);

			// A null level converts to 0, and a non-numeric level throws FormatException before
			// any request is made.
			LevelFilter clevelId = new LevelFilter(Convert.ToInt32(level, CultureInfo.InvariantCulture), true, false);
			List<LevelFilter> filtersList = new List<LevelFilter>();
			filtersList.Add(clevelId);

			string output = null;
			try
			{
				output = this.TrySubmitRequest(
				 creds =>
				 {
					 var call = new Call(
						"excelPlanning",
						"EIP",
						provider.GetCredential(),
						serial,
						false,
						instanceCode,
						sheetId,
						"A",
						true,
						version,
						false,
						json,
						true,
						false,
						filtersList);

						return GetCallString(call);
				 },
				 provider,
				 out errorMessage);
			}
			catch (PlanningClientException ex)
			{
				Logger.LogException(ex);
				errorMessage = ex.Message;
			}

			if (string.IsNullOrEmpty(errorMessage))
			{
				// The response is parsed only when there is no error; otherwise null is returned
				// with errorMessage set.
				splitRow = SheetBeans.SplitRow.loadXML(output);
			}

			return splitRow;
		}

		/// <summary>
		/// Deletes the rows.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="serial">The serial.</param>
		/// <param name="instanceCode">The instance code.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="level">The level.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <param name="finalValue">The final value.</param>
		/// <param name="blankValue">if set to <c>true</c> [blank value].</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A Planning split row response.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">provider</exception>
		/// <exception cref="System.ArgumentNullException">column</exception>
		public SheetBeans.AddSplit DeleteRow(string version, IConnectionInfoProvider provider, string serial, string instanceCode, string sheetId, string level, out string errorMessage, string row, string column, string finalValue, bool blankValue, double value)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			if (column == null)
			{
				throw new ArgumentNullException(nameof(column));
			}

			SheetBeans.AddSplit splitRow = null;
			object par = null;
			// The value is chosen by the same blank, "dr" text and number rule as in SplitRows.
			if (blankValue)
			{
				par = new
				{
					blank = true
				};
			}
			else if (!column.StartsWith("dr", StringComparison.Ordinal))
			{
				par = new
				{
					number = value
				};
			}
			else
			{
				par = new
				{
					text = finalValue
				};
			}

			var valueObj = new
			{
				slotId = new
				{
					rowId = row,
					columnId = column
				},
				value = par
			};

			object[] parameters = { valueObj };

			var arguments = new
			{
				action = "deleteSplit",
				version = 0,
				parameters
			};

			string json = JsonConvert.SerializeObject(arguments);

			// Unlike SplitRows, a PlanningClientException here is not caught and reaches the
			// caller.
			string output = this.TrySubmitRequest(
			 creds =>
			 {
				 string xmlCall = "<?xml version='1.0' encoding='UTF-8'?><call method=\"excelPlanning\" callerName=\"EIP\">"
					 + AdaptiveAPI.GetCredentialXml(creds, instanceCode)
					 + "<version id=\"{0}\" isDefault=\"false\"/> <sheet id=\"{1}\" serial=\"{2}\" requesttype=\"{3}\" usewebsheetapi=\"true\"  />"
					 + "<requestJSON><![CDATA[{4}]]></requestJSON>"
					 + "<format useInternalCodes=\"true\" includeUnmappedItems=\"false\"/><filters><levels><level id=\"{5}\" isRollup=\"true\" includeDescendants=\"false\"/></levels></filters></call>";

				 return string.Format(
					 CultureInfo.InvariantCulture,
					 xmlCall,
					 version,
					 sheetId,
					 serial,
					 "A",
					 EscapeCData(json),
					 HttpUtility.HtmlEncode(level));
			 },
			 provider,
			 out errorMessage);

			if (string.IsNullOrEmpty(errorMessage))
			{
				splitRow = SheetBeans.AddSplit.loadXML(output);
			}

			return splitRow;
		}

		/// <summary>
		/// Creates CSV commit request to be used when making a save call to EIP.
		/// </summary>
		/// <param name="activeSheet">The sheet to be used to generate the request.</param>
		/// <param name="version">The version.</param>
		/// <param name="credential">The credential info.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="level">The level.</param>
		/// <param name="accountId">The account the sheet is being filtered by</param>
		/// <param name="viewState">A JSON string holding all of a cube sheet's snapshotted dimensions</param>
		/// <exception cref="System.ArgumentNullException">credential</exception>
		/// <exception cref="System.ArgumentNullException">activeSheet</exception>
		/// <seealso cref="ElvaVio.Connection.ICredential"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.SheetBeans.ChangeList"/>
		/// <seealso cref="ElvaVio.OfficeConnect.Planning.Sheets.SheetBeans.RowChanges"/>
		[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "XmlCall is XML in string format which would break if we let its strings be localized")]
		public static string CreateCSVCommitRequest(ISheet activeSheet, string version, ElvaVio.Connection.ICredential credential, string sheetId, string level, string accountId, string viewState)
		{
			if (credential == null)
			{
				throw new ArgumentNullException(nameof(credential));
			}

			if (activeSheet == null)
			{
				throw new ArgumentNullException(nameof(activeSheet));
			}

			var changes = activeSheet.ChangeList;
			var viewBy = activeSheet.ViewByMode;
			var serial = activeSheet.SerialId;

			// The slots are {0} version, {1} sheet id, {2} serial, {3} request type "A", {4}
			// account id, {5} view mode, {6} client upload data and {7} level. The credential XML
			// is part of the format string, so it must hold no braces.
			string xmlCall = "<?xml version='1.0' encoding='UTF-8'?><call method=\"excelPlanning\" callerName=\"EIP\">"
				+ AdaptiveAPI.GetCredentialXml(credential, activeSheet.InstanceCode)
				+ "<version id=\"{0}\" isDefault=\"false\"/> <sheet id=\"{1}\" serial=\"{2}\" requesttype=\"{3}\" accountid=\"{4}\" viewmode=\"{5}\" usewebsheetapi=\"true\"  />{6}"
				+ "<format useInternalCodes=\"true\" includeUnmappedItems=\"false\"/><filters><levels><level id=\"{7}\" isRollup=\"true\" includeDescendants=\"false\"/></levels></filters></call>";
			StringBuilder csvBuilder = new StringBuilder();
			foreach (var rowChange in changes.Rows)
			{
				var rowKey = rowChange.Key;
				var row = rowChange.Value;
				string delete = string.Empty;
				var slotString = new StringBuilder();
				string accountSplitId = null;
				string parentSplitId = null;
				string finalAccountSplitId = null;
				string finalSplitName = null;
				string csOption1 = string.Empty;
				bool isSplit = false;
				bool addSplit = false;
				bool deleteSplit = false;
				bool splitRow = false;
				bool csNoteStart = false;
				string csNoteKey = null;

				// Remove grid cell changes from the payload if they exist as part of the row changes which may include addSplit etc
				RemoveDuplicateSplitCellChanges(row.Changes);

				var finalPlan = row.RowInfo.Plan;
				// For non-cube sheets the ids come from the digit-and-comma runs of the row info.
				// Cube sheets fill finalAccountSplitId and finalSplitName for each cell change
				// from the tuple instead.
				if (activeSheet.PlanningSheetType != APSheetType.Cube)
				{
					finalAccountSplitId = Utilities.FindConsecutiveDigitsAndCommas(row.RowInfo.AccountId);
					finalSplitName = Utilities.RemoveNonNumerics(row.RowInfo.AccountSplitId);
					parentSplitId = Utilities.FindConsecutiveDigitsAndCommas(row.RowInfo.ParentAccountSplitId);
				}

				accountSplitId = row.RowInfo.AccountSplitName;

				if (row.RowInfo.IsSplit)
				{
					isSplit = true;
				}

				foreach (var cellChange in row.Changes)
				{
					string attributeId = null;
					// columnIdx stays -1 on non-cube sheets and is only read for cube grid cells.
					int columnIdx = -1;

					if (activeSheet.PlanningSheetType == APSheetType.Cube)
					{
						AccountTreeNode node = activeSheet.AccountTree.lookupNodeByAid(row.RowInfo.AccountId);
						int xlRow = node.xlRow;
						columnIdx = activeSheet.GetExcelColumnIndex(cellChange.ColumnId);
						CubeSheetBeans.Tuple tuple = activeSheet.CellToTuple(xlRow, columnIdx);
						StringBuilder valStrBuilder = new StringBuilder();
						// The row dimension values are joined by commas, so ids 12 and 34 give
						// "12,34".
						tuple.rowsVals().ForEach(cv =>
						{
							if (valStrBuilder.Length != 0)
							{
								valStrBuilder.Append(',');
							}

							valStrBuilder.Append(cv.i);
						});
						finalAccountSplitId = valStrBuilder.ToString();
						finalSplitName = Utilities.StripAccountIdPrefixesForCubeSheets(row.RowInfo.AccountSplitId);

						// The first column value becomes the dv-id of a cube cell note added by
						// this change.
						CubeSheetBeans.CubeVal cubVal = tuple.colsVals()[0];
						attributeId = cubVal.i;
					}

					if (cellChange.type == Change.ChangeType.addSplit)
					{
						addSplit = true;
					}

					if (cellChange.type == Change.ChangeType.deleteSplit)
					{
						deleteSplit = true;
					}

					if (cellChange.type == Change.ChangeType.splitRow)
					{
						splitRow = true;
					}

					string csOption;

					finalPlan = Utilities.FindConsecutiveDigitsAndCommas(finalPlan);
					if (cellChange.type == Change.ChangeType.addSplit)
					{
						// For addSplit, entries with an empty new value are left out. Other change
						// types write every entry, including empty ones.
						csOption = FilterChanges(activeSheet, cellChange).Aggregate(
						new StringBuilder(),
						(sb, kvp) =>
						{
							return string.IsNullOrEmpty(kvp.Value.New)
							? sb.Append(string.Empty)
							: sb.AppendFormat(CultureInfo.InvariantCulture, " {0}=\"{1}\" ", kvp.Key, HttpUtility.HtmlEncode(kvp.Value.New));
						},
						sb =>
						{
							return sb.ToString();
						});
					}
					else
					{
						csOption = FilterChanges(activeSheet, cellChange).Aggregate(
						new StringBuilder(),
						(sb, kvp) =>
						{
							return sb.AppendFormat(CultureInfo.InvariantCulture, " {0}=\"{1}\" ", kvp.Key, HttpUtility.HtmlEncode(kvp.Value.New));
						},
						sb =>
						{
							return sb.ToString();
						});
					}

					var val = cellChange.value;
					if (cellChange.type == Change.ChangeType.gridCell)
					{
						if (activeSheet.PlanningSheetType == APSheetType.Cube)
						{
							var header = activeSheet.GetGridCellHeader(columnIdx);
							slotString.AppendFormat(CultureInfo.InvariantCulture, "<cell  cv=\"{0}\"  dv-id=\"{1}\" />", cellChange.value, header.id);
						}
						else
						{
							slotString.AppendFormat(CultureInfo.InvariantCulture, "<slot  cv=\"{0}\"  number=\"{1}\" />", cellChange.value, activeSheet.SheetModel.GetRelativeTimeSlot(cellChange.ColumnId));
						}
					}
					else if (cellChange.type == Change.ChangeType.splitRow)
					{
						// splitRow and addSplit overwrite csOption1, so when a row has several of
						// these changes only the last one's attributes are sent.
						csOption1 = csOption;
					}
					else if (cellChange.type == Change.ChangeType.addSplit)
					{
						csOption1 = csOption;
					}
					else if (cellChange.type == Change.ChangeType.deleteSplit)
					{
						// This marks the row for deletion. The slots of a deleteSplit change are
						// skipped below.
						delete = " delete=\"yes\"";
					}
					else if (cellChange.type == Change.ChangeType.modeledCell && !string.IsNullOrEmpty(csOption))
					{
						if (!csOption.Contains("=") && !csOption1.Contains("="))
						{
							csOption1 = csOption + "=\"" + HttpUtility.HtmlEncode(val) + "\" ";
						}
						else
						{
							csOption1 += " " + csOption;
						}
					}

					// A slot with a formula value is sent as an encoded fv; otherwise its plain
					// value is sent as cv.
					if (cellChange.Slots != null && cellChange.type != Change.ChangeType.deleteSplit)
					{
						foreach (var slot in cellChange.Slots)
						{
							if (string.IsNullOrEmpty(slot.FormulaValue))
							{
								slotString.AppendFormat(
									CultureInfo.InvariantCulture,
									"<slot  cv=\"{0}\"  number=\"{1}\" />",
									slot.value,
									activeSheet.SheetModel.GetRelativeTimeSlot(slot.ColumnId));
							}
							else
							{
								slotString.AppendFormat(
									CultureInfo.InvariantCulture,
									"<slot  fv=\"{0}\"  number=\"{1}\" />",
									HttpUtility.HtmlEncode(slot.FormulaValue),
									activeSheet.SheetModel.GetRelativeTimeSlot(slot.ColumnId));
							}
						}
					}

					if (cellChange.type == Change.ChangeType.deleteCellNote)
					{
						// The cell-notes element is opened once per row, at the first note change,
						// and closed after the loop.
						if (!csNoteStart)
						{
							csNoteStart = true;
							csNoteKey += "<cell-notes>";
						}

						SheetBeans.GridCell gridCell = activeSheet.GetGridCell(rowKey, cellChange.ColumnId);
						// When the grid cell is not found, the id attribute is written empty.
						var noteIndex = gridCell?.nteNdx;
						csNoteKey += "<cell-note delete=\"yes\" id=\"" + noteIndex + "\"/>";
					}
					else if (cellChange.type == Change.ChangeType.addCellNote)
					{
						if (!csNoteStart)
						{
							csNoteStart = true;
							csNoteKey += "<cell-notes>";
						}

						var userId = activeSheet.SheetModel.userId;
						if (activeSheet.PlanningSheetType == APSheetType.Cube)
						{
							csNoteKey += "<cell-note dv-id=\"" + attributeId + "\" id=\"-1\" last-edited-by-id=\"" + userId + "\"><![CDATA[" + EscapeCData(cellChange.CellNoteText) + "]]></cell-note>";
						}
						else
						{
							int columnNumber = cellChange.ColumnId.Number;
							string columnNumberStr = columnNumber.ToString(CultureInfo.InvariantCulture);

							csNoteKey += "<cell-note dv-id=\"" + columnNumberStr + "\" id=\"-1\" last-edited-by-id=\"" + userId + "\" plan-rollup-mode=\"" + cellChange.RollupMode + "\"><![CDATA[" + EscapeCData(cellChange.CellNoteText) + "]]></cell-note>";
						}
					}
				}

				if (csNoteStart)
				{
					csNoteKey += "</cell-notes>";
				}

				// The row element is chosen by precedence: splitRow, then deleteSplit, then
				// addSplit or an existing split, then a plain non-cube row, and a cube row last.
				if (splitRow)
				{
					csvBuilder.AppendFormat(CultureInfo.InvariantCulture, "<row acct-id=\"{0}\" plan=\"{1}\" acct-split-id=\"{2}\" acct-split-label=\"\" parent-acct-split-id=\"{3}\" {4} {5} ><slot-data>{6}</slot-data>{7}</row > ", finalAccountSplitId, finalPlan, finalSplitName, parentSplitId, csOption1, delete, slotString, csNoteKey);
				}
				else if (deleteSplit)
				{
					// A deleteSplit row carries no slot data and no notes.
					csvBuilder.AppendFormat(CultureInfo.InvariantCulture, "<row acct-id=\"{0}\" plan=\"{1}\" acct-split-id=\"{2}\" acct-split-label=\"\" {3}></row>", finalAccountSplitId, finalPlan, finalSplitName, delete);
				}
				else if (addSplit | isSplit)
				{
					csvBuilder.AppendFormat(CultureInfo.InvariantCulture, "<row acct-id=\"{0}\" plan=\"{1}\" acct-split-id=\"{2}\" acct-split-label=\"{3}\" {4} {5} ><slot-data>{6}</slot-data>{7}</row>", finalAccountSplitId, finalPlan, finalSplitName, HttpUtility.HtmlEncode(accountSplitId), csOption1, delete, slotString, csNoteKey);
				}
				else if (activeSheet.PlanningSheetType != APSheetType.Cube)
				{
					csvBuilder.AppendFormat(CultureInfo.InvariantCulture, "<row acct-id=\"{0}\" plan=\"{1}\" {2} ><slot-data>{3}</slot-data>{4}</row>", finalAccountSplitId, finalPlan, csOption1, slotString, csNoteKey);
				}
				else
				{
					csvBuilder.AppendFormat(CultureInfo.InvariantCulture, "<row dv-id=\"{0}\"><cells>{1}</cells>{2}</row>", finalAccountSplitId, slotString, csNoteKey);
				}
			}

			var csvXml = csvBuilder.ToString();
			var csXml = string.Empty;

			if (activeSheet.PlanningSheetType == APSheetType.Cube)
			{
				// Cube rows are wrapped by the cube view state, and without one nothing is
				// uploaded. The viewState argument is not used for cube sheets.
				csXml = activeSheet.CubeViewState != null ?
					activeSheet.CubeViewState.GetClientUploadDataXml(csvXml, level, activeSheet) :
					string.Empty;

				string levelValue = null;
				// For cube sheets the selected member under key "-1" decides the level id. When it
				// is absent or not found in the level dimension, the level argument is kept.
				activeSheet.CubeViewState?.SelectedMembers.TryGetValue("-1", out levelValue);

				if (!string.IsNullOrEmpty(levelValue))
				{
					CubeSheetBeans.CubeVal cubeVal = activeSheet?.cubeMetaDataModel.LevelDim.getCubeValById(levelValue);
					if (cubeVal != null)
					{
						level = cubeVal.idAsIntStr();
					}
				}
			}
			else
			{
				// construct client upload data xml
				csvXml = csvBuilder.ToString();
				// For non-cube sheets, viewState is appended as given after the rows inside
				// client-upload-data.
				csXml = string.Format(CultureInfo.InvariantCulture, "<client-upload-data coarsestStrataId=\"{0}\">{1}{2}</client-upload-data>", activeSheet.CoarsestStratumId, csvXml, viewState);
			}

			// The level is the only slot HTML-encoded here.
			return string.Format(CultureInfo.InvariantCulture, xmlCall, version, sheetId, serial, "A", accountId, AdaptiveAPI.GetViewModeAttributeValue(viewBy), csXml, HttpUtility.HtmlEncode(level));
		}

		/// <summary>
		/// Keys not starting with "dim" pass through, and the view-by-plan key is sent as
		/// changed-plan="true". Keys starting with "dim" pass only when their column has a header
		/// that is not an attribute.
		/// </summary>
		private static IEnumerable<KeyValuePair<string, CellChangeValue>> FilterChanges(ISheet activeSheet, Change chg)
		{
			foreach (KeyValuePair<string, CellChangeValue> it in chg.DriversAndDimensions)
			{
				// Exclude dimensions that are attributes
				if (!it.Key.StartsWith("dim", StringComparison.Ordinal))
				{
					// Replace view by for plan decorations.
					if (it.Key.Equals(ViewByPlanAttributeValue, StringComparison.Ordinal))
					{
						yield return new KeyValuePair<string, CellChangeValue>("changed-plan", new CellChangeValue("true"));
					}
					else
					{
						yield return it;
					}
				}
				else
				{
					SheetBeans.Header header = activeSheet.GetGridCellHeader(new ColumnId(it.Key));
					// A missing header yields false, so that dimension is left out.
					if (!header?.IsAttribute ?? false)
					{
						yield return it;
					}
				}
			}
		}

		/// <summary>
		/// Makes the call to Planning to save any edits to a given sheet.
		/// </summary>
		/// <param name="activeSheet">The reference to the active Sheet to push back to Planning.</param>
		/// <param name="version">The selected version.</param>
		/// <param name="provider">The connection info.</param>
		/// <param name="sheetId">The sheet id of the current sheet.</param>
		/// <param name="level">The level id to be used with the call.</param>
		/// <param name="accountId">The account id to use with the call.</param>
		/// <param name="errorMessage">An out parameter that is either null or has an error message.</param>
		/// <param name="viewState">A string containing starting locations for a cube sheet</param>
		/// <returns>
		/// A false boolean if the refresh fails and it returns a true as long as the cells are refreshable.
		/// </returns>
		/// <exception cref="System.ArgumentException">Version Id cannot be null or empty. - version</exception>
		public bool CsvCommit(ISheet activeSheet, string version, IConnectionInfoProvider provider, string sheetId, string level, string accountId, out string errorMessage, string viewState)
		{
			if (string.IsNullOrEmpty(version))
			{
				throw new ArgumentException("Version Id cannot be null or empty.", nameof(version));
			}

			Throw.IfNull(provider, nameof(provider));

			if (string.IsNullOrEmpty(sheetId))
			{
				throw new ArgumentException("Sheet Id cannot be null or empty.", nameof(sheetId));
			}

			bool success = false;

			_ = this.TrySubmitRequest(
			 creds => AdaptiveAPI.CreateCSVCommitRequest(activeSheet, version, creds, sheetId, level, accountId, viewState),
			 provider,
			 out errorMessage);

			// Success means errorMessage is null or empty. The server text for a failed sheet
			// control save is replaced by a generic message, and success stays false. Exceptions
			// thrown while building the request, such as for a null activeSheet, propagate out of
			// TrySubmitRequest.
			if (errorMessage == null)
			{
				// This is the success case.
				success = true;
			}
			else if (string.IsNullOrEmpty(errorMessage))
			{
				// Handle the fringe case when the error message comes back empty.
				success = true;
			}
			else if (errorMessage.Contains("Sheet control save failed", StringComparison.CurrentCulture))
			{
				// Handle custom error message for splits that may be unknown to EIP client
				errorMessage = Strings.GenericSheetControlSaveError;
			}

			return success;
		}

		/// <summary>
		/// Creates the API CSV commit request including the user's credentials.
		/// </summary>
		/// <param name="credential">The user's credential.</param>
		/// <param name="instanceCode">The selected instance code.</param>
		/// <param name="versionId">The selected version ID.</param>
		/// <param name="sheetId">The sheet id.</param>
		/// <param name="serial">The current serial.</param>
		/// <param name="requestType">The type of request being made.</param>
		/// <param name="accountId">The selected account id.</param>
		/// <param name="viewMode">The row dimension.</param>
		/// <param name="json">The json string being used in the call.</param>
		/// <param name="levelId">The selected level id.</param>
		/// <returns>A completed Commit CSV api call</returns>
		private static string CreateApiRequestXml(
			ElvaVio.Connection.ICredential credential,
			string instanceCode,
			string versionId,
			string sheetId,
			string serial,
			string requestType,
			string accountId,
			ViewMode viewMode,
			string json,
			string levelId)
		{
			// The JSON sits between newlines in a CDATA section and is escaped for it. Only the
			// level id is HTML-encoded. The credential XML is part of the format string, so it
			// must hold no braces.
			string xmlCall = "<?xml version='1.0' encoding='UTF-8'?><call method=\"excelPlanning\" callerName=\"EIP\">" + GetCredentialXml(credential, instanceCode) +
				"<version id=\"{0}\" isDefault=\"false\"/> <sheet id=\"{1}\" serial=\"{2}\" requesttype=\"{3}\" accountid=\"{4}\" viewmode=\"{5}\" usewebsheetapi=\"true\"  />" +
				"\n<requestJSON><![CDATA[{6}]]></requestJSON>\n" +
				"<format useInternalCodes=\"true\" includeUnmappedItems=\"false\"/><filters><levels><level id=\"{7}\" isRollup=\"true\" includeDescendants=\"false\"/></levels></filters></call>";

			return string.Format(
				CultureInfo.InvariantCulture,
				xmlCall,
				versionId,
				sheetId,
				serial,
				requestType,
				accountId,
				AdaptiveAPI.GetViewModeAttributeValue(viewMode),
				EscapeCData(json),
				HttpUtility.HtmlEncode(levelId));
		}

		/// <summary>
		/// Splits any CDATA end marker in the text so that it can be placed inside a CDATA section.
		/// </summary>
		/// <param name="text">The text to place inside a CDATA section.</param>
		/// <returns>The text with every CDATA end marker split across two sections.</returns>
		private static string EscapeCData(string text)
		{
			// Example: "a]]>b" becomes "a]]]]><![CDATA[>b". That closes the section after "]]" and
			// opens a new one starting with ">", so the parsed text is still "a]]>b". Null stays
			// null.
			return text?.Replace("]]>", "]]]]><![CDATA[>");
		}

		/// <summary>
		/// Tries to make a call to PLanning.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <returns>The response string.</returns>
		/// <exception cref="ElvaVio.OfficeConnect.Planning.Sheets.CredentialValidationException">Thrown if unable to make calls due to invalid credentials.</exception>
		/// <seealso cref="CredentialValidationException"/>
		/// <seealso cref="ElvaVio.Connection.ICredential"/>
		private string TrySubmitRequest(Func<ElvaVio.Connection.ICredential, string> action, IConnectionInfoProvider provider, out string errorMessage)
		{
			// At most two attempts. The first asks the provider for its credential with false and
			// the retry with true. Only a CredentialValidationException leads to the retry; any
			// other exception leaves the method at once.
			int attempt = 0;
			errorMessage = string.Empty;

			while (attempt < 2)
			{
				try
				{
					var credential = provider.GetCredential(attempt > 0);
					// A null credential ends the loop without another attempt and falls through to
					// the CredentialValidationException below.
					if (credential == null)
					{
						break;
					}

					string responseString = webServiceRequest(provider.PlanningAPIUrl.AbsoluteUri, action(credential));

					// A service-level error does not throw here. The response string is still
					// returned, so callers must check errorMessage before using it.
					errorMessage = Utilities.CheckResponseIsError(responseString);

					return responseString;
				}
				catch (CredentialValidationException ex)
				{
					Logger.LogException(ex);
				}
				finally
				{
					// This also runs when the try block returns, which has no effect because the
					// method has already left the loop.
					attempt++;
				}
			}

			// Reached when both attempts failed credential validation, or when the provider gave
			// no credential.
			throw new CredentialValidationException();
		}

		/// <summary>
		/// Removes duplicate cell change. For example, If a row change has a addSplit change and also a gridCell change
		/// It will remove the gridCell change objects.
		/// </summary>
		/// <param name="changes">Collection of changes associated with a row</param>
		private static void RemoveDuplicateSplitCellChanges(IEnumerable<Change> changes)
		{
			// changes is enumerated several times and must yield the same items each time.
			if (!changes.Skip(1).Any())
			{
				// All has only one change do nothing
				return;
			}

			// Only the first addSplit, splitRow or parentRowUpdate change is trimmed.
			Change splitCellChange = changes.FirstOrDefault(change => change.type == Change.ChangeType.addSplit || change.type == Change.ChangeType.splitRow || change.type == Change.ChangeType.parentRowUpdate);
			if (splitCellChange == null)
			{
				// None of the changes have the split or rowSplit, return just leave
				return;
			}

			// Remove Grid cells changes
			if (splitCellChange.Slots != null)
			{
				// Find all the distict changes as hashset
				HashSet<string> columnNumbers = new HashSet<string>(changes.Where(change => change.type == Change.ChangeType.gridCell).Select(change => change.ColumnId.Value));
				// Slots of the split change that share a column with any gridCell change are
				// removed, so each value is sent once, through the grid cell change.
				if (columnNumbers.Count > 0)
				{
					// The list is built first so that removing slots does not alter the sequence
					// being read.
					List<Slot> slotsToBeRemoved = splitCellChange.Slots.Where(slot => columnNumbers.Contains(slot.ColumnId.Value)).ToList();
					foreach (Slot slot in slotsToBeRemoved)
					{
						splitCellChange.RemoveSlot(slot);
					}
				}
			}

			// Remove Drivers or dimensions changes
			if (splitCellChange.HasDriversDims)
			{
				// Drivers and dimensions that the first modeledCell change also sets are removed
				// from the split change.
				Change modeledCellChange = changes.FirstOrDefault(change => change.type == Change.ChangeType.modeledCell);
				if (modeledCellChange?.HasDriversDims ?? false)
				{
					// Cell changes have drivers or dims
					List<string> driversAndDimsToBeRemoved = splitCellChange.DriversAndDimensions.Keys.Where(key => modeledCellChange.DriversAndDimensions.ContainsKey(key)).ToList();
					foreach (var driverOrDim in driversAndDimsToBeRemoved)
					{
						splitCellChange.DriversAndDimensions.Remove(driverOrDim);
					}
				}
			}
		}

		/// <summary>
		/// Checks the exception message and determines the error type.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		/// <returns>The type of error that occurred.</returns>
		/// <seealso cref="WebServiceErrorType"/>
		public static WebServiceErrorType GetErrorType(string errorMessage)
		{
			// This is an ordinal prefix match, and a null message counts as Unknown.
			if (errorMessage?.StartsWith(AdaptiveAPI.SheetModelTimeoutError, StringComparison.Ordinal) == true)
			{
				return WebServiceErrorType.ModelTimeOut;
			}

			return WebServiceErrorType.Unknown;
		}

		/// <summary>
		/// Maps view by mode to <see cref="ElvaVio.Planning.Client.ExcelPlanning.ViewByMode"/>.
		/// </summary>
		/// <param name="viewMode">View by mode to map.</param>
		/// <returns>Mapped client view mode.</returns>
		/// <seealso cref="ElvaVio.Planning.Client.ExcelPlanning.ViewByMode"/>
		private static ElvaVio.Planning.Client.ExcelPlanning.ViewByMode ViewModeToClientViewMode(ViewMode viewMode)
		{
			switch (viewMode)
			{
				case ViewMode.ViewByAccount:
					return ElvaVio.Planning.Client.ExcelPlanning.ViewByMode.ViewByAccount;
				case ViewMode.ViewByPlan:
					return ElvaVio.Planning.Client.ExcelPlanning.ViewByMode.ViewByPlan;
			}

			// Unknown modes fall back to ViewByAccount.
			return ElvaVio.Planning.Client.ExcelPlanning.ViewByMode.ViewByAccount;
		}

		/// <summary>
		/// Creates an instance of <see cref="Instance"/> based on <see cref="ElvaVio.Planning.Client.Instance"/>.
		/// </summary>
		/// <param name="instance">Planning instance to derive from.</param>
		/// <returns>An instance of <see cref="Instance"/> initialized by values of <see cref="ElvaVio.Planning.Client.Instance"/>.</returns>
		/// <seealso cref="Instance"/>
		/// <seealso cref="InstanceResponse.Output"/>
		/// <seealso cref="ElvaVio.Planning.Client.InstanceOutput.Instances"/>
		/// <seealso cref="ElvaVio.Planning.Client.Instance"/>
		private static Instance CreatePlanningInstance(ElvaVio.Planning.Client.Instance instance)
		{
			// The session timeout is given in minutes, so 30 becomes a 30-minute TimeSpan.
			Instance planningInstance = new Instance(
				new PlanningInstanceIdentity(instance.Code),
				instance.Name,
				instance.IsDefault,
				instance.Options.Contains(ElementAccessControlOption, StringComparison.Ordinal))
			{
				SessionTimeout = TimeSpan.FromMinutes(instance.SessionTimeout)
			};

			return planningInstance;
		}

		/// <summary>
		/// Determines whether the specified instance is a valid Planning instance and can be consumed by the client.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <returns>
		/// <c>true</c> if the specified instance is valid; otherwise, <c>false</c>.
		/// </returns>
		/// <see cref="ElvaVio.Planning.Client.InstanceOutput.Instances"/>
		/// <see cref="Instance"/>
		private static bool IsValidPlanningInstance(ElvaVio.Planning.Client.Instance instance)
		{
			// The instance needs both the planning product and the excel interface option,
			// compared ordinally.
			return instance.Products.Contains(PlanningProductCode, StringComparison.Ordinal)
				&& instance.Options.Contains(ExcelInterfaceForPlanningOption, StringComparison.Ordinal);
		}

		/// <summary>
		/// Releases resources held by this instance.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases resources held by this instance.
		/// </summary>
		/// <param name="disposing">
		/// True if <see cref="Dispose()"/> was called explicity; otherwise, false if being invoked from the finalizer.
		/// </param>
		/// <seealso cref="Dispose()"/>
		protected virtual void Dispose(bool disposing)
		{
			// A second call does nothing.
			if (!this.disposed)
			{
				if (disposing)
				{
					// Only the telemetry queue is released. The static HTTP client factory is
					// shared by all instances and is left alone.
					this.telemetryQueue?.Dispose();
				}

				this.disposed = true;
			}
		}
	}
}
