using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Reads and applies part suppressions for the selected locations. The intended order is
	/// CanApply, then the Suppressions dialog, then ApplyToSelectedLocations with the confirmed
	/// settings. GetPartSuppressions may return null values when any part lacks a setting. Callers
	/// that apply one set to every location must normalize those values first.
	/// </summary>
	public interface IPartSuppressionsService
	{
		/// <summary>
		/// Validates to see if all the locations from the selection can have part suppressions possibly applied to it.
		/// </summary>
		/// <param name="selectedLocations">All selected locations for the user</param>
		/// <returns>Whether all selected parts can be suppressed</returns>
		bool Validate(IEnumerable<ILocationInfo> selectedLocations);

		/// <summary>
		/// Determines whether the Suppressions dialog can be shown for a potential apply action.
		/// </summary>
		/// <param name="selectedLocations">All selected locations for the user</param>
		/// <returns>Whether Suppressions Dialog should be shown.</returns>
		bool CanApply(IEnumerable<ILocationInfo> selectedLocations);

		/// <summary>
		/// Gets the first or default value for part suppressions in the selection. This method can return a ReportPartSuppressions with null values for suppressions
		/// in a report part. This means that at least one report part has a null value for the suppresion even if it is the first in the selection. Callers to
		/// this method should make sure that they normalize the values to the first in the list if that is what they want to apply to all.
		/// </summary>
		/// <param name="selectedLocations">All selected locations for the user</param>
		/// <returns>First or default part suppression values determined by the selection</returns>
		PartSuppressions GetPartSuppressions(IEnumerable<ILocationInfo> selectedLocations);

		/// <summary>
		/// Applies the part suppressions to the selected locations.
		/// This should only be called after CanApply for the selection passes and the user confirms that they want to
		/// apply it via the Suppressions dialog. The settings passed are from the dialog after confirmation so they should be trusted.
		/// </summary>
		/// <param name="partSuppressions">Values that will be applied to each selected location</param>
		/// <param name="selectedLocations">All selected locations for the user</param>
		/// <param name="editSuppressionLocations">If true, the display of virtual blanks and zeros over stacked dimensions will be toggled to match the suppression being applied.</param>
		void ApplyToSelectedLocations(PartSuppressions partSuppressions, IEnumerable<ILocationInfo> selectedLocations, bool editSuppressionLocations);
	}
}
