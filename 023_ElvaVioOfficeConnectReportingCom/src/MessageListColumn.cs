/*
 * Names the columns of a message list; None is 0, the default.
 */
namespace ElvaVio.OfficeConnect.Reporting.Common
{
    public enum MessageListColumn
    {
        None,
        Message,
        Sheet,
        Row,
        Column,
        Type
}
}
