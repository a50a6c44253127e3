namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// What a view's start or end period is measured from. For Plan, Current and Next the
    /// period's value is an offset in leaf periods; for Leaf it is a timeslot.
    /// </summary>
    public enum CalendarPeriodType
    {
        Version = 0,
        Plan,
        Current,
        Leaf,
        EndOfVersion,
        Next
    }
}
