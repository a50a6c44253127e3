using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Resolves calendar element identities against a model instance. relativeDate anchors the
    /// special identities, so the same input can yield different results for different dates. Pass
    /// the same date to both methods when their results must agree.
    /// </summary>
    public interface ICalendarElementResolver
    {
        /// <summary>
        /// Gets a report element identity set from a list of calendar element identities using
        /// the instance factory based on a specified model instance.
        /// </summary>
        /// <param name="identities">The set of identites to resolve.</param>
        /// <param name="relativeDate">The date time used to resolve special identities.</param>
        /// <returns>A report element identity set.</returns>
        Task<FilteredElementIdentitySet> GetResolvedCalendarIdentitySetAsync(IEnumerable<CalendarElementIdentity> identities, DateTime relativeDate);

        /// <summary>
        /// Resolves element identities based on a specified model instance.
        /// </summary>
        /// <param name="identities">The element identities.</param>
        /// <param name="relativeDate">The date time used to resolve special identities.</param>
        /// <returns>List of the resolved identities.</returns>
        Task<IEnumerable<CalendarElementIdentity>> ResolveCalendarIdentitiesAsync(IEnumerable<CalendarElementIdentity> identities, DateTime relativeDate);
    }
}
