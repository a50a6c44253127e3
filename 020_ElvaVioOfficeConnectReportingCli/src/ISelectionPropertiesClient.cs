/*
 * Shows selection properties with three nullable suppression flags and a location type, returning
 * the dialog response.
 */
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ISelectionPropertiesClient
    {
        SelectionPropertiesDialogResponse ShowDialog(bool? suppressRounding, bool? suppressNull, bool? suppressZero, LocationType locationType);
    }
}
