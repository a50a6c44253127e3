namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// The ways a planning sheet can be viewed.
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// Default view.
        /// </summary>
        Default = 0,

        /// <summary>
        /// View by account.
        /// </summary>
        ViewByAccount = 1,

        /// <summary>
        /// View by plan.
        /// </summary>
        ViewByPlan = 2,
        ACCOUNT = ViewByPlan,
        LEVEL = 3,
        ROW_HIERARCHY = ViewByPlan,
        Accounts = 5,
        Amounts = 6,
        Variance = 7
    }
}
