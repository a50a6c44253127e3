/*
 * Groups the four tab view models of the properties dialog into one object. The constructor
 * rejects a null for any part, so each get-only property is set from construction on and never
 * changes afterwards.
 */
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// Holds the view models of the document properties tabs: general, filters, formats and
    /// explore.
    /// </summary>
    public class DocumentPropertiesViewModel
    {
        public DocumentPropertiesViewModel(
            DocumentPropertiesGeneralViewModel general,
            DocumentPropertiesFiltersViewModel filters,
            DocumentPropertiesFormatsViewModel formats,
            DocumentPropertiesExploreViewModel explore)
        {
            // The arguments are checked in parameter order, so the exception names the first null
            // one. For example, passing null for both filters and formats reports filters.
            General = general ?? throw new ArgumentNullException(nameof(general));
            Filters = filters ?? throw new ArgumentNullException(nameof(filters));
            Formats = formats ?? throw new ArgumentNullException(nameof(formats));
            Explore = explore ?? throw new ArgumentNullException(nameof(explore));
        }

        public DocumentPropertiesGeneralViewModel General { get; }

        public DocumentPropertiesFiltersViewModel Filters { get; }

        public DocumentPropertiesFormatsViewModel Formats { get; }

        public DocumentPropertiesExploreViewModel Explore { get; }
    }
}
