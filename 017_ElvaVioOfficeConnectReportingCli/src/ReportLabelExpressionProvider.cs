namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Given document labels, sheet, and locations, provides the longest expression showing different labels.
    /// </summary>
    public class ReportLabelExpressionProvider : IReportLabelExpressionProvider
    {
        /// <summary>
        /// The fields are fixed at construction, so one instance always builds criteria for the
        /// same book name.
        /// </summary>
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        private readonly ILocationManagerAsync locationManager;
        private readonly string bookName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportLabelExpressionProvider"/> class.
        /// </summary>
        /// <param name="criteriaAccessFactory">The criteria access factory.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="bookName">Book name.</param>
        public ReportLabelExpressionProvider(
            ICriteriaAccessFactory criteriaAccessFactory,
            ILocationManagerAsync locationManager,
            string bookName)
        {
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, "criteriaAccessFactory");
            this.locationManager = Throw.IfNull(locationManager, "locationManager");
            this.bookName = Throw.IfNullOrEmpty(bookName, "bookName");
        }

        /// <summary>
        /// This method is deprecated; please use GetExpressionAsync instead.
        /// </summary>
        /// <param name="dataInstance">The data instance to build criteria from.</param>
        /// <param name="document">The document where to get the labels from.</param>
        /// <param name="sheet">The sheet where to get the labels from.</param>
        /// <param name="labelTypeInfos">Given a sheet, labelTypeInfos can be used to map the label to their text.</param>
        /// <param name="locationInfos">The locations to show labels for. </param>
        /// <returns>The string representing the longest expression showing different labels.</returns>
        public string GetExpression(DataInstance dataInstance, Document document, Sheet sheet, IEnumerable<LabelTypeInfo> labelTypeInfos, IEnumerable<ILocationInfo> locationInfos)
        {
            // Blocks the calling thread until the async version finishes; the awaits inside use
            // ConfigureAwait(false), so their continuations do not need the caller's context to
            // resume.
            return this.GetExpressionAsync(dataInstance, document, sheet, labelTypeInfos, locationInfos).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Given document labels, sheet, and locations, provides the longest expression showing different labels.
        /// </summary>
        /// <param name="dataInstance">The data instance to build criteria from.</param>
        /// <param name="document">The document where to get the labels from.</param>
        /// <param name="sheet">The sheet where to get the labels from.</param>
        /// <param name="labelTypeInfos">Given a sheet, labelTypeInfos can be used to map the label to their text.</param>
        /// <param name="locationInfos">The locations to show labels for. </param>
        /// <returns>The string representing the longest expression showing different labels.</returns>
        public async Task<string> GetExpressionAsync(DataInstance dataInstance, Document document, Sheet sheet, IEnumerable<LabelTypeInfo> labelTypeInfos, IEnumerable<ILocationInfo> locationInfos)
        {
            // The argument checks run before any awaited call, so a bad argument fails at once,
            // before any criteria provider is created.
            Throw.IfNullOrEmpty(labelTypeInfos, "labelTypeInfos");
            Throw.IfNull(locationInfos, "locationInfos");
            Throw.IfNull(dataInstance, "dataInstance");

            // A missing document or sheet is not an error: it yields no shared expression, the
            // same result as a selection whose labels differ.
            if (document == null)
            {
                return null;
            }

            if (sheet == null)
            {
                return null;
            }

            var criteriaProvider = await this.criteriaAccessFactory.CreateCriteriaProviderAsync(dataInstance, this.bookName, document.GetDefinition<ReportDocumentDefinition>()).ConfigureAwait(false);

            // ToDictionary throws if two label entries share the same LabelDefinition, so
            // definitions must be unique across all label types passed in.
            var labelDefinitionMap = labelTypeInfos.SelectMany(t => t.Labels).ToDictionary(l => l.LabelDefinition, l => l.DisplayText);

            // With no locations the loop never runs and the result stays null.
            string expression = null;
            bool isInitial = true;

            var locations = await this.locationManager.GetLocationsAsync(locationInfos).ConfigureAwait(false);

            foreach (var location in locations)
            {
                // A location with an empty cell address is treated as the sheet corner; it gets no
                // coordinates and so counts as having no label.
                var isAtSheetCorner = LocationHelper.GetCellAddress(location).IsEmpty;
                var coordinates = isAtSheetCorner ? null : criteriaProvider.GetCoordinateProperties(sheet, location);
                var label = coordinates?.Label;

                // The first location sets the candidate text; every later one must match it
                // exactly, ordinally, or the result becomes null.
                if (isInitial)
                {
                    expression = GetLabelExpression(label);
                }
                else if (!string.Equals(expression, GetLabelExpression(label), System.StringComparison.Ordinal))
                {
                    // Once null, the expression stays null unless a later location also yields
                    // null, since null equals null; a null label is therefore compared like any
                    // other text.
                    expression = null;
                }

                isInitial = false;
            }

            return expression;

            // Local function so it can read labelDefinitionMap built above without passing it
            // along.
            string GetLabelExpression(ReportLabel label)
            {
                if (label == null)
                {
                    return null;
                }

                var cultureInfo = CultureInfo.CurrentCulture;
                var formatText = label.TokenizedText;
                var arguments = label.LabelDefinitions.Select(l =>
                {
                    // A definition missing from the map gives a null argument, which string.Format
                    // writes as empty text in its placeholder.
                    labelDefinitionMap.TryGetValue(l, out string labelText);
                    return labelText;
                }).ToArray();
                // TokenizedText is a composite format string whose indexes refer to
                // LabelDefinitions in order; an index beyond that count throws FormatException.
                return string.Format(cultureInfo, formatText, arguments);
            }
        }
    }
}
