/*
 * Values select which of three actions a dialog performs.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    public enum DialogMode
    {
        Add,
        Delete,
        Rename
    }
}
