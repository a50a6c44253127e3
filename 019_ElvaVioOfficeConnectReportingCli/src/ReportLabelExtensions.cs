using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Globalization;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal static partial class ReportLabelExtensions
    {
        /// <summary>
        /// Doubled braces are literal in a format string, so this wraps the text in braces: "Name"
        /// becomes "{Name}".
        /// </summary>
        private const string LabelTagFormat = "{{{0}}}";

        /// <summary>
        /// Gets the display text of a report label by replacing all tokens with corresponding text, with the context of the given data session.
        /// </summary>
        /// <param name="label">The report label</param>
        /// <param name="dataSession">The data session with the information to calculate the display text for a report label.</param>
        public static string GetDisplayText(this ReportLabel label, DataSession dataSession)
        {
            if (label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            // For Excel and Word, we use the current culture. Excel does not handle any numbers that use a Euro punctuated format.
            // If the other Office clients will use CultureInfo.InvariantCulture instead, it should be passed in as a parameter.
            var cultureInfo = CultureInfo.CurrentCulture;

            var tokenizedText = label.TokenizedText;
            object[] tokenValues = label.LabelDefinitions.Select(l => GetLabelDefinitionText(l, dataSession)).ToArray();
            // Placeholders {0}, {1}, ... in the tokenized text take the label definitions' texts
            // in order, so the text must not use an index beyond the definition count.
            return string.Format(cultureInfo, tokenizedText, tokenValues);
        }

        private static string GetElementLabelFullName(ReportElementLabelDefinition elementLabel, DataSession dataSession)
        {
            ReportElementResult result = dataSession.GetElements();
            ReportElementType type = result.GetElementType(elementLabel.ElementTypeId);

            if (type == null)
            {
                // An element type that is not in the session's results is shown as the placeholder
                // unknown name rather than failing.
                return GetFormattedLabelText(ElvaVio.OfficeConnect.Reporting.Common.Strings.UnknownElementName);
            }

            return GetFormattedLabelText(type.Name, type.GetLabelDisplayName(elementLabel.Id));
        }

        private static string GetFormattedLabelText(string text)
        {
            return string.Format(CultureInfo.CurrentCulture, LabelTagFormat, text);
        }

        private static string GetFormattedLabelText(string elementTypeName, string labelName)
        {
            return string.Format(CultureInfo.CurrentCulture, Strings.ReportElementLabelTextFormat, elementTypeName, labelName);
        }
    }
}
