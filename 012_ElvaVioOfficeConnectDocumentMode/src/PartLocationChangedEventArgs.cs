using System;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// <see cref="EventArgs"/> containing data for the <see cref="Part.PartLocationChanged"/> event.
    /// </summary>
    public class PartLocationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the original location.
        /// </summary>
        public Location OriginalLocation { get; }

        /// <summary>
        /// Gets the part whose location changed.
        /// </summary>
        public Part Part { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="PartLocationChangedEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="originalLocation">The original location.</param>
        /// <param name="part">The part.</param>
        public PartLocationChangedEventArgs(Location originalLocation, Part part)
        {
            // Both values are required because handlers look the part up by its original location.
            this.OriginalLocation = originalLocation ?? throw new ArgumentNullException(nameof(originalLocation));
            this.Part = part ?? throw new ArgumentNullException(nameof(part));
        }
    }
}
