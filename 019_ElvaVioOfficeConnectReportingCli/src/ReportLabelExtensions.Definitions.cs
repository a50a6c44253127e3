using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal static partial class ReportLabelExtensions
    {
        /// <summary>
        /// Gets the text that stands for one label definition in a label's display text.
        /// </summary>
        /// <param name="labelDefinition">The label definition.</param>
        /// <param name="dataSession">The data session with the instance and the element types.</param>
        /// <returns>The text; empty for a label type without text.</returns>
        private static string GetLabelDefinitionText(LabelDefinition labelDefinition, DataSession dataSession)
        {
            if (labelDefinition == null)
            {
                throw new ArgumentNullException(nameof(labelDefinition));
            }

            switch (labelDefinition.LabelType)
            {
                case LabelType.InstanceLabel:
                    return GetFormattedLabelText(dataSession.DataInstance.GetLabelDisplayName(((InstanceLabelDefinition)labelDefinition).Id));
                case LabelType.ElementLabel:
                    return GetElementLabelFullName((ReportElementLabelDefinition)labelDefinition, dataSession);
                case LabelType.System:
                    return GetFormattedLabelText((labelDefinition as SystemLabelDefinition)?.DisplayText);
                default:
                    return string.Empty;
            }
        }
    }
}
