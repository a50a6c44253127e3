namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// A linked block of a document found by a linked-items review filter, with the spreadsheet range
    /// it is linked to.
    /// </summary>
    public class ReviewFilterLinkedFolioInfo
    {
        public string DetailBlockId { get; set; }

        public bool IsTableLink { get; set; }

        public string RangeName { get; set; }
    }
}
