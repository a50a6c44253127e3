/*
 * Lists the outcomes an action can end in; the later names are aliases that share the first names'
 * values.
 */
namespace ElvaVio.OfficeConnect.Common
{
    public enum ActionEndState
    {
        None,
        Success,
        Failed,
        Canceled,
        InvalidEndState,
        InformationNeeded,
        NotStarted = None,
        Failure = Failed,
        Completed = Success,
        Complete = Success,
        UserAbort = Canceled
    }
}
