namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// The identity of a changed row: its plan (level), account and, for split rows, the split.
    /// </summary>
    public class RowInfo
    {
        public string Plan { get; set; }

        public string AccountId { get; set; }

        public string AccountSplitId { get; set; }

        public string ParentAccountSplitId { get; set; }

        public string AccountSplitName { get; set; }

        public bool IsSplit { get; set; }

        public RowInfo(string plan, string accountId, string accountSplitId, string parentAccountSplitId, string accountSplitName, bool isSplit)
        {
            this.Plan = plan;
            this.AccountId = accountId;
            this.AccountSplitId = accountSplitId;
            this.ParentAccountSplitId = parentAccountSplitId;
            this.AccountSplitName = accountSplitName;
            this.IsSplit = isSplit;
        }
    }
}
