namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// How the rows of a sheet are laid out: by account, or by plan (level), which the request
    /// sends as viewmode="plan".
    /// </summary>
    public enum ViewByMode
    {
        Default = 0,
        ViewByAccount,
        Level,
        ViewByPlan = Level
    }
}
