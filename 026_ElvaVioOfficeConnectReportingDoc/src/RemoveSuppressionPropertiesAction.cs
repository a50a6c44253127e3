using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Removes all suppression elements of a specified <see cref="ContentType" /> from the report parts at the given locations.
    /// </summary>
    public sealed class RemoveSuppressionPropertiesAction : RemoveReportDefinitionAction
    {
        private readonly ContentType contentTypeToRemove;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="documentManager">Generic document manager.</param>
        /// <param name="document">Generic Document.</param>
        /// <param name="locationManager">LocationManager instance</param>
        /// <param name="locations">An initial collection of locations to remove suppressions of the given <see cref="ContentType" /> from.</param>
        /// <param name="contentTypeToRemove">The <see cref="ContentType" /> of report properties to remove.</param>
        public RemoveSuppressionPropertiesAction(
            DocumentManager documentManager,
            Document document,
            ILocationManagerAsync locationManager,
            IEnumerable<Location> locations,
            ContentType contentTypeToRemove)
            : base(
                documentManager,
                document,
                locationManager,
                locations)
        {
            // ReportDefinition and Undefined are rejected here so every later call handles a
            // suppression type; any other enum value is accepted now and only fails when a part is
            // processed.
            if (contentTypeToRemove == ContentType.ReportDefinition || contentTypeToRemove == ContentType.Undefined)
            {
                throw new ArgumentOutOfRangeException(nameof(contentTypeToRemove), @"This action can only remove suppression ContentTypes.");
            }

            this.contentTypeToRemove = contentTypeToRemove;
        }

        /// <summary>
        /// Remove suppression property containing contents with the <see cref="RemoveReportDefinitionAction.ContentType" /> from the <see cref="ReportPart" />'s <see cref="Suppressions" />
        /// element.
        /// </summary>
        /// <param name="part">A potentially suppressed <see cref="ReportPart" />.</param>
        /// <param name="location"><see cref="Location"/> of <see cref="ReportPart"/>.</param>
        /// <returns>A task that returns <strong>True</strong> if the operation was successful; otherwise <strong>False</strong></returns>
        protected override Task<bool> RemoveInternalAsync(ReportPart part, Location location)
        {
            // Both arguments are checked even though the part alone is edited; the location is
            // required by the base contract.
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // A part with no suppressions reports false so the caller can tell nothing was
            // changed; the type-specific removal below is not attempted.
            if (!part.Suppressions.HasSuppressions)
            {
                return Task.FromResult(false);
            }

            switch (this.contentTypeToRemove)
            {
                case ContentType.ReportSuppressions:
                    // Suppression locations are cleared as a whole, while the three cases below
                    // each null one setting and leave the others in place.
                    part.Suppressions.ClearSuppressionLocations();
                    return Task.FromResult(true);
                case ContentType.ReportSuppressZero:
                    part.Suppressions.SuppressZero = null;
                    return Task.FromResult(true);
                case ContentType.ReportSuppressNull:
                    part.Suppressions.SuppressNull = null;
                    return Task.FromResult(true);
                case ContentType.ReportSuppressRounding:
                    part.Suppressions.SuppressRounding = null;
                    return Task.FromResult(true);
                // Undefined is refused by the constructor, so this branch is reached only by a
                // suppression type with no case above.
                case ContentType.Undefined:
                default:
                    // Should not ever happen since this is set during construction and verified at that time.
                    throw new InvalidOperationException(FormattableString.Invariant($"Cannot remove {this.contentTypeToRemove} content from part {part} suppressions."));
            }
        }
    }
}
