/*
 * Tri-state toggle value used by ITreeItem.ToggleState: off, on or indeterminate.
 */
namespace ElvaVio.OfficeConnect.Common
{
    public enum ToggleState
    {       
        Off,

        On,

        Indeterminate
    }
}
