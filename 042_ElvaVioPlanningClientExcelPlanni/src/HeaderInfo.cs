namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// The text of a row's header cell in one column, and the id of the element it shows.
    /// </summary>
    public class HeaderInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
