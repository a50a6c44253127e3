/*
 * Answers calendar questions for one data instance by building a calendar manager once and handing
 * each query to it. The first query of any kind goes through GetCalendarProviderAsync, which gets
 * a CalendarResult from the optional shared cache or, failing that, from the calendar data-adapter
 * client, registers it in a new CalendarManager and keeps that manager in a field. Later queries
 * reuse the stored manager and make no further fetches. Each public method checks its arguments
 * first, then awaits the manager and passes its arguments through, so the manager is built only
 * for calls that get past their guards.
 */
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.DataAccess
{
    /// <summary>
    /// The purpose of this class is to provider access to the Calendar
    /// </summary>
    public class CalendarProvider : ICalendarElementAccessAsync, ICalendarInfoProviderAsync
    {
        /// <summary>
        /// Set on the first successful call to GetCalendarProviderAsync and reused after that;
        /// while it is null, the next query builds it.
        /// </summary>
        private ICalendarProvider calendarProvider;
        /// <summary>
        /// The data instance whose calendars are loaded, passed both to the cache lookup and to the
        /// client request.
        /// </summary>
        private readonly DataInstance instance;
        private readonly ConnectionInfo connectionInfo;
        private readonly ICalendarDataAdapterClient calendarClient;
        /// <summary>
        /// Optional: the constructor does not check it for null, and GetCalendarResultAsync skips
        /// the cache lookup when it is null.
        /// </summary>
        private readonly IDataAccessCache dataAccessCache;
        /// <summary>
        /// Assigned only in GetCalendarProviderAsync, so GetCalendarResultAsync can hand it back
        /// only after a calendar manager has been built.
        /// </summary>
        private CalendarResult calendarResult;
        /// <summary>
        /// Used only in GetCalendarResultAsync, around the client request, so that only one service
        /// fetch from this provider runs at a time.
        /// </summary>
        private readonly AsyncLock asyncLock = new AsyncLock();

        /// <summary>
        /// Constructor
        /// </summary>
        public CalendarProvider(DataInstance instance, ConnectionInfo connectionInfo, ICalendarDataAdapterClient calendarClient, IDataAccessCache dataAccessCache)
        {
            this.instance = Throw.IfNull(instance, nameof(instance));
            this.connectionInfo = Throw.IfNull(connectionInfo, nameof(connectionInfo));
            this.calendarClient = Throw.IfNull(calendarClient, nameof(calendarClient));
            // Unlike the other dependencies, a null cache is accepted and means calendars always
            // come from the client.
            this.dataAccessCache = dataAccessCache;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CalendarDateRange> GetCalendarRangeAsync()
        {
            // The range comes from the registered calendars, so this call fetches them if no
            // earlier query has.
            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            return calendarProvider.CalendarRange;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<IKeyedResult<Identity, string>> GetDisplayTextAsync(IEnumerable<ReportingCalendarElementIdentity> identities)
        {
            // The guard runs before the manager is awaited, so a call with no identities fails
            // without fetching any calendars.
            Throw.IfNullOrEmpty(identities, nameof(identities));

            var calendarProvider = await this.GetCalendarProviderAsync().ConfigureAwait(false);
            var identityDisplayTexts = await calendarProvider.GetDisplayTextAsync(identities).ConfigureAwait(false);

            return identityDisplayTexts;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<IEnumerable<CalendarDurationType>> GetDurationTypesAsync(IEnumerable<string> ids)
        {
            Throw.IfNullOrEmpty(ids, nameof(ids));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetDurationTypesAsync(ids).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(IEnumerable<CalendarElementIdentity> identities)
        {
            Throw.IfNullOrEmpty(identities, nameof(identities));

            var calendarProvider = await this.GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetElementsAsync(identities).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(IEnumerable<CalendarElementIdentity> identities, DateTime referenceDate)
        {
            Throw.IfNullOrEmpty(identities, nameof(identities));

            var calendarProvider = await this.GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetElementsAsync(identities, referenceDate).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<IKeyedResult<Identity, CalendarElementIdentity>> GetRelativeElementIdentitiesAsync(IEnumerable<ReportCalendarElement> elements, DateTime relativeDate)
        {
            Throw.IfNullOrEmpty(elements, nameof(elements));

            var calendarProvider = await this.GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetRelativeElementIdentitiesAsync(elements, relativeDate).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CalendarDurationType> GetYearDurationAsync(CalendarIdentity calendarId)
        {
            Throw.IfNull(calendarId, nameof(calendarId));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetYearDurationAsync(calendarId).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<DateTime> GetValidReportDateAsync(DateTime dateToValidate)
        {
            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            // Validation is synchronous on the manager; only getting the manager itself may need
            // to wait.
            return calendarProvider.GetValidReportDate(dateToValidate);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<bool> IsValidDateAsync(DateTime dateToCheck)
        {
            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            // Like GetValidReportDateAsync, this awaits only the manager lookup and then checks
            // the date synchronously.
            return calendarProvider.IsValidDate(dateToCheck);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<ReportCalendarElement> GetElementAsync(CalendarIdentity calendarId, CalendarDurationType durationType, CalendarDurationType relativeToDurationType, DateTime referenceDate, int offset)
        {
            Throw.IfNull(calendarId, nameof(calendarId));
            Throw.IfNull(durationType, nameof(durationType));
            Throw.IfNull(relativeToDurationType, nameof(relativeToDurationType));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            // This overload takes an extra relativeToDurationType that is null-checked and passed
            // on alongside the offset; the overload below leaves it out.
            return await calendarProvider.GetElementAsync(calendarId, durationType, relativeToDurationType, referenceDate, offset).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<ReportCalendarElement> GetElementAsync(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime referenceDate, int offset)
        {
            Throw.IfNull(calendarId, nameof(calendarId));
            Throw.IfNull(durationType, nameof(durationType));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetElementAsync(calendarId, durationType, referenceDate, offset).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<ReportCalendarElement> GetElementAsync(DatePartCalendarElementIdentity datePartIdentity, DateTime relativeDate)
        {
            Throw.IfNull(datePartIdentity, nameof(datePartIdentity));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetElementAsync(datePartIdentity, relativeDate).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<ReportCalendarElement> GetElementAsync(RelativeCalendarElementIdentity relativeIdentity, DateTime relativeDate)
        {
            Throw.IfNull(relativeIdentity, nameof(relativeIdentity));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            // Relative identities just need to be converted to calendar element identities.
            return calendarProvider.GetElement((CalendarElementIdentity)relativeIdentity, relativeDate);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<IEnumerable<ReportCalendarElement>> GetElementsAsync(ReportCalendarElement element, CalendarDurationType newDurationType)
        {
            Throw.IfNull(element, nameof(element));
            Throw.IfNull(newDurationType, nameof(newDurationType));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            // Re-expresses an existing element under another duration type, so the result is a
            // sequence of elements rather than a single one.
            return await calendarProvider.GetElementsAsync(element, newDurationType).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<ReportCalendarElement> GetElementByOrdinalAsync(CalendarIdentity calendarId, CalendarDurationType durationType, int ordinal)
        {
            Throw.IfNull(calendarId, nameof(calendarId));
            Throw.IfNull(durationType, nameof(durationType));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetElementByOrdinalAsync(calendarId, durationType, ordinal).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<ReportCalendarElement> GetElementByOrdinalAsync(CalendarIdentity calendarId, CalendarDurationType durationType, CalendarDurationType relativeToDurationType, int ordinal, DateTime referenceDate)
        {
            Throw.IfNull(calendarId, nameof(calendarId));
            Throw.IfNull(durationType, nameof(durationType));
            Throw.IfNull(relativeToDurationType, nameof(relativeToDurationType));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetElementByOrdinalAsync(calendarId, durationType, relativeToDurationType, ordinal, referenceDate).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<int> GetElementOrdinalAsync(CalendarIdentity calendarId, CalendarDurationType durationType, CalendarDurationType relativeToDurationType, DateTime referenceDate)
        {
            Throw.IfNull(calendarId, nameof(calendarId));
            Throw.IfNull(durationType, nameof(durationType));
            Throw.IfNull(relativeToDurationType, nameof(relativeToDurationType));

            var calendarProvider = await GetCalendarProviderAsync().ConfigureAwait(false);
            return await calendarProvider.GetElementOrdinalAsync(calendarId, durationType, relativeToDurationType, referenceDate).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CalendarResult> GetCalendarResultAsync()
        {
            // Stays null unless the cache supplies a result, and that is what decides below
            // whether the client must be called.
            CalendarResult returnResult = null;
            // if caching is not null, try to get the data from there.
            if (dataAccessCache != null)
            {
                // The cache is asked on every call, even when a local result already exists,
                // because this lookup comes before the local check.
                returnResult = await dataAccessCache.GetCalendarResultAsync(instance).ConfigureAwait(false);
            }
            // if we already have it locally, use that.
            if (calendarResult != null)
            {
                // A local result wins over whatever the cache returned; once a manager has been
                // built, every later call returns this same object.
                return calendarResult;
            }
            // guard against concurrent requests while fetching from the service
            if (returnResult == null)
            {
                // Reached only when there is no local result and the cache gave nothing or was
                // absent; the lock keeps concurrent callers on this provider from requesting at
                // the same moment.
                using (await asyncLock.LockAsync().ConfigureAwait(false))
                {
                    returnResult = await calendarClient.GetCalendarsAsync(instance, connectionInfo).ConfigureAwait(false);
                }
            }

            // The fetched result is not stored here; GetCalendarProviderAsync stores it in
            // calendarResult, so until a manager exists, each call without a cache hit asks the
            // client again.
            return returnResult;
        }

        private async Task<ICalendarProvider> GetCalendarProviderAsync()
        {
            // Fast path for every query after the first, skipping both the cache and the client.
            if (calendarProvider != null)
            {
                return calendarProvider;
            }

            // Stored in the field before the manager is built, which later lets
            // GetCalendarResultAsync return this result without looking anywhere else.
            calendarResult = await GetCalendarResultAsync().ConfigureAwait(false);

            // The manager is built and given its calendars before it is stored in the field, so
            // any query that reads the field gets one that already has the calendars registered.
            var calendarManager = new CalendarManager();
            calendarManager.RegisterCalendars(calendarResult);
            calendarProvider = calendarManager;

            return calendarProvider;
        }
    }
}
