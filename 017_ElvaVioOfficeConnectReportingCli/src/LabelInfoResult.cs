using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Contains the information for all of the labels
    /// </summary>
    public sealed class LabelInfoResult
    {
        /// <summary>
        /// Gets the label types.
        /// </summary>
        /// <value>
        /// The label types.
        /// </value>
        public IEnumerable<LabelTypeInfo> LabelTypes { get; private set; }

        /// <summary>
        /// Gets the label expression.
        /// </summary>
        /// <value>The label expression.</value>
        public string Expression { get; private set; }

        /// <summary>
        /// Gets the sheet identifier.
        /// </summary>
        /// <value>
        /// The sheet identifier.
        /// </value>
        public string SheetIdentifier { get; private set; }

        /// <summary>
        /// Gets the location infos.
        /// </summary>
        /// <value>
        /// The location infos.
        /// </value>
        public IEnumerable<ILocationInfo> LocationInfos { get; private set; }

        /// <summary>
        /// Expression may be null; the other three arguments must not be null or empty.
        /// </summary>
        public LabelInfoResult(IEnumerable<LabelTypeInfo> labelTypes, string expression, string sheetIdentifier, IEnumerable<ILocationInfo> locationInfos)
        {
            // An empty label type or location list throws, so consumers can rely on at least one
            // entry.
            this.LabelTypes = Throw.IfNullOrEmpty(labelTypes, nameof(labelTypes));
            this.SheetIdentifier = Throw.IfNullOrEmpty(sheetIdentifier, nameof(sheetIdentifier));
            this.LocationInfos = Throw.IfNullOrEmpty(locationInfos, nameof(locationInfos));
            this.Expression = expression;
        }
    }
}
