/*
 * Sheet visibility states; Hidden and VeryHidden alias UserHidden and SystemHidden.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public enum SheetVisibility
    {
        Visible = 0,
        UserHidden = 1,
        SystemHidden = 2,
        Hidden = UserHidden,
        VeryHidden = SystemHidden
    }
}
