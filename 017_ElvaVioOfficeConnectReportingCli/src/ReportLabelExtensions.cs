/*
 * Builds the display text of a report label by turning each of its label definitions into text and
 * substituting those texts into the label's tokenized format string. GetDisplayText resolves all
 * definitions concurrently, then formats them in definition order. How a definition becomes text
 * depends on its label type: instance labels are named by the data instance, element labels by an
 * element type lookup, and system labels by their own display text. Any other type becomes an
 * empty string.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Holds helper methods around spreadsheet application core.
    /// </summary>
    internal static class ReportLabelExtensions
    {
        /// <summary>
        /// With string.Format the doubled braces are literal, so the text ends up wrapped in
        /// braces: "Name" becomes "{Name}".
        /// </summary>
        private const string LabelTagFormat = "{{{0}}}";

        public static async Task<string> GetDisplayText(this ReportLabel label, IReportElementTypeAccess elementTypeAccess, DataInstance dataInstance)
        {
            Throw.IfNull(label, "label");

            // Task.WhenAll returns results in the order of LabelDefinitions, so argument i fills
            // placeholder {i} of TokenizedText. A fault in any one definition faults the whole
            // call.
            var definitionText = await Task.WhenAll(label.LabelDefinitions.Select(l => GetLabelDefinitionText(l, elementTypeAccess, dataInstance))).ConfigureAwait(false);
            var culture = CultureInfo.CurrentCulture;
            var formatText = label.TokenizedText;
            var arguments = definitionText;
            return string.Format(culture, formatText, arguments);
        }

        private static async Task<string> GetLabelDefinitionText(LabelDefinition labelDefinition, IReportElementTypeAccess elementTypeAccess, DataInstance dataInstance)
        {
            if (labelDefinition == null)
            {
                throw new ArgumentNullException("labelDefinition");
            }

            switch (labelDefinition.LabelType)
            {
                case LabelType.InstanceLabel:
                    // The direct cast requires that a definition of type InstanceLabel is an
                    // InstanceLabelDefinition.
                    return GetFormattedLabelText(dataInstance.GetLabelDisplayName(((InstanceLabelDefinition)labelDefinition).Id));
                case LabelType.ElementLabel:
                    return await GetElementLabelFullName(labelDefinition as ReportElementLabelDefinition, elementTypeAccess).ConfigureAwait(false);
                case LabelType.System:
                    // Because of "as" and "?.", a definition that is not a SystemLabelDefinition
                    // gives null text, which formats as "{}".
                    return GetFormattedLabelText((labelDefinition as SystemLabelDefinition)?.DisplayText);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets a name of the report element with respect to the label provided.
        /// These are element type name and the name of the label for this type of element,
        /// both localized.
        /// </summary>
        /// <param name="elementLabel">A label to get name with respect to.</param>
        /// <param name="elementTypeAccess">An element type access to query element information.</param>
        /// <returns>The formatted name of the label.</returns>
        private static async Task<string> GetElementLabelFullName(ReportElementLabelDefinition elementLabel, IReportElementTypeAccess elementTypeAccess)
        {
            // Asks for a single element type id and keeps only the first result, or null if
            // nothing came back.
            var elementType = (await elementTypeAccess.GetElementTypesAsync(new[] { elementLabel.ElementTypeId }).ConfigureAwait(false)).AllResults.FirstOrDefault();
            if (elementType == null)
            {
                // An element type that can't be found gets the localized unknown-element text,
                // also in braces.
                return GetFormattedLabelText(Strings.UnknownElementName);
            }

            return GetFormattedLabelText(elementType.Name, elementType.GetLabelDisplayName(elementLabel.Id));
        }

        private static string GetFormattedLabelText(string text)
        {
            return string.Format(CultureInfo.CurrentCulture, LabelTagFormat, text);
        }

        private static string GetFormattedLabelText(string elementTypeName, string labelName)
        {
            // Unlike the single-text form, this uses the resource format string with the element
            // type name as {0} and the label name as {1}, not the brace tag.
            return string.Format(CultureInfo.CurrentCulture, Properties.Resources.ReportElementLabelTextFormat, elementTypeName, labelName);
        }
    }
}
