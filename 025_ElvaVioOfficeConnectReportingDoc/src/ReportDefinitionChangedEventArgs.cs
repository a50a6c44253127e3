using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Provides data for events raised when a report definition associated with a sheet changes.
    /// </summary>
    public class ReportDefinitionChangedEventArgs : SheetChangedEventArgs
    {
        /// <summary>
        /// Gets the type of change that initiated the event.
        /// </summary>
        public ReportDefinitionChangeType ChangeType { get; }

        /// <summary>
        /// Gets the locations that were changed as part of this change event.
        /// </summary>
        public IEnumerable<Location> Locations { get; }

        /// <summary>
        /// Initializes a new instance of the ReportDefinitionChangedEventArgs class.
        /// </summary>
        /// <param name="sheet">The sheet on which the change occurred, or null if the change occurred globally.</param>
        /// <param name="document">The document object from which this event is being fired.</param>
        public ReportDefinitionChangedEventArgs(Sheet sheet, Document document)
            : this(sheet, document, ReportDefinitionChangeType.Unspecified)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ReportDefinitionChangedEventArgs class.
        /// </summary>
        /// <param name="sheet">The sheet on which the change occurred, or null if the change occured globally.</param>
        /// <param name="document">The document object from which this event is being fired.</param>
        /// <param name="changeType">The type of change that initiated the event.</param>
        public ReportDefinitionChangedEventArgs(Sheet sheet, Document document, ReportDefinitionChangeType changeType)
            : base(sheet, document)
        {
            // Locations stays null on this path; only the four-argument constructor sets it.
            ChangeType = changeType;
        }

        /// <summary>
        /// Initializes a new instance of the ReportDefinitionChangedEventArgs class.
        /// </summary>
        /// <param name="sheet">The sheet on which the change occurred, or null if the change occured globally.</param>
        /// <param name="document">The document object from which this event is being fired.</param>
        /// <param name="changeType">The type of change that initiated the event.</param>
        /// <param name="locations">The locations that were changed.</param>
        public ReportDefinitionChangedEventArgs(Sheet sheet, Document document, ReportDefinitionChangeType changeType, IEnumerable<Location> locations)
            : this(sheet, document, changeType)
        {
            // Stored as given and not copied, so a null argument leaves Locations null and a lazy
            // sequence is evaluated each time it is enumerated.
            Locations = locations;
        }
    }
}
