/*
 * Exposes a report definition's explore options as two boolean properties. Both properties read
 * and write straight through to that options object, so the view model itself stores no copy of
 * either value.
 */
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class DocumentPropertiesExploreViewModel
    {
        private readonly ExploreOptions options;

        public DocumentPropertiesExploreViewModel(ReportDocumentDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // The options object is captured once here, so if the definition later gets a
            // different options instance, these properties keep reading and writing the old one.
            options = definition.Options.ExploreOptions;
        }

        public bool RefreshOnExpand
        {
            get { return options.RefreshOnExpand; }
            set { options.RefreshOnExpand = value; }
        }

        public bool UpdateExpandedElementsOnRefresh
        {
            get { return options.UpdateExpandedElementsOnRefresh; }
            set { options.UpdateExpandedElementsOnRefresh = value; }
        }
    }
}
