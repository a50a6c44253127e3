namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// The new value (or formula) of one time column of a grid row change.
    /// </summary>
    public class Slot
    {
        public string value;

        public ColumnId ColumnId { get; set; }

        public string FormulaValue { get; set; }

        public Slot(string value, ColumnId columnId, string formulaValue)
        {
            this.value = value;
            this.ColumnId = columnId;
            this.FormulaValue = formulaValue;
        }
    }
}
