using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Reporting.Common;
using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Base class of providers used for retrieving all sorts of elements and their hierarchies (trees).
    /// Each data adapter creating elements implements this class to request appropriate elements from its data source.
    /// </summary>
    public abstract class ReportElementProvider
    {
        /// <summary>
        /// Returns the element tree of the provided data within the given instance.
        /// </summary>
        /// <param name="dataInstance">The data instance to process.</param>
        /// <returns>Element trees of the provided data within the given instance.</returns>
        public abstract ReportElementNode GetElementTree(DataInstance dataInstance);

        /// <summary>
        /// Credential used to request data from its service.
        /// </summary>
        protected ICredential Credential { get; }

        /// <summary>
        /// Connection info.
        /// </summary>
        protected ConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Gets a value indicating where this provider should be evaluated in relation to other providers;
        /// values are assigned loosely in increments of 1000, so a provider could slip in between the assigned values if necessary.
        /// </summary>
        /// <remarks>
        /// If not specified then <see cref="int.MaxValue"/> is assumed.
        /// As a general guideline <see cref="ReportElementProvider"/> implementations in this order: (year, year version)
        /// <see cref="SortOrder"/> values should start at 1000 and increment accordingly.
        /// </remarks>
        public virtual int SortOrder { get { return int.MaxValue; } }

        /// <summary>
        /// Gets messages from the most recent call to <see cref="GetElementTree"/>.
        /// </summary>
        public IEnumerable<ResultMessage> Messages { get; protected set; } = Array.Empty<ResultMessage>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementProvider"/> class.
        /// </summary>
        /// <param name="credential">Credential used to request data.</param>
        /// <param name="connectionInfo">Connection info.</param>
        protected ReportElementProvider(ICredential credential, ConnectionInfo connectionInfo)
        {
            // Both values are stored without validation; a derived provider receives them as
            // given.
            this.Credential = credential;
            this.ConnectionInfo = connectionInfo;
        }
    }
}
