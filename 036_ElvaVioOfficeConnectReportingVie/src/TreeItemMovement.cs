/*
 * Lists the ways a tree item can be moved, with None meaning no move.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    internal enum TreeItemMovement
    {
        None,
        Top,
        Up,
        Down,
        Bottom
    }
}
