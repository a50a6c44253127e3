/*
 * Enumerates outcomes of checking whether sheets may be copied or moved.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public enum CanCopyMoveResult
    {
        None,
        Allowed,
        NotAllowed,
        MovingAllSheetsNotAllowed,
        InstanceConvert
    }
}
