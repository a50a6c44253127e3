/*
 * The result kinds for a change: no conflict, a conflict, or invalid.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public enum ChangeConflictType
    {
        None,
        Conflict,
        InvalidChange
        
    }
}
