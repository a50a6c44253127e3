using ElvaVio.Common;
using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Instant request for details. This is a synthetic request, not a logical OLAP request.
    /// </summary>
    /// <remarks>
    /// Instances of this class are not immutable, but should be treated as if they are.
    /// </remarks>
    internal class ShowDetailRequest
    {
        #region Constructors

        /// <summary>
        /// The elements are kept as passed, not copied, so a lazy sequence is enumerated each time
        /// Elements is read.
        /// </summary>
        public ShowDetailRequest(IEnumerable<ReportElement> reportElements, Identity elementsVersion)
        {
            this.Elements = reportElements ?? throw new ArgumentNullException("reportElements");
            // May be null; only reportElements is checked.
            this.ElementsVersion = elementsVersion;
        }
        #endregion

        #region Properties

        public IEnumerable<ReportElement> Elements { get; }

        public Identity ElementsVersion { get; }
        #endregion
    }
}
