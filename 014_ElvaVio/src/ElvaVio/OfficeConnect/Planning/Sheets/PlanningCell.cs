namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Globalization;
    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// One sheet cell as the planning code sees it: its address, its value and what kind of value
    /// it holds. The host (for example Excel) supplies the subclass that reads and writes the cell.
    /// </summary>
    public abstract class PlanningCell
    {
        private const string ServerDateFormat = "MM/dd/yyyy";

        public bool stringVal;
        public bool doubleVal;
        public bool dateVal;
        public bool blankVal;
        public bool invFormula;
        public bool isOverflow;

        protected double dval;
        protected string sval;

        public CellAddress CellAddress { get; protected set; }

        public virtual double DoubleValue { get { return this.dval; } set { this.dval = value; } }

        public virtual string StringValue { get { return this.sval; } }

        public abstract object Value { get; set; }

        public abstract object Value2 { get; set; }

        /// <summary>
        /// The cell's date in the form the server takes; a cell holding no date keeps its text.
        /// </summary>
        public string toAPServerDate()
        {
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
            if (this.blankVal)
            {
                return string.Empty;
            }

            if (this.dateVal || this.doubleVal)
            {
                return DateTime.FromOADate(this.dval).ToString(ServerDateFormat, culture);
            }

            DateTime date;
            if (DateTime.TryParse(this.sval, culture, DateTimeStyles.None, out date))
            {
                return date.ToString(ServerDateFormat, culture);
            }

            return this.sval;
        }

        /// <summary>
        /// Whether the cell holds the given grid value: numbers compare by value, blank matches
        /// an empty value, anything else compares as text.
        /// </summary>
        public bool ValueEquals(string value)
        {
            if (this.blankVal)
            {
                return string.IsNullOrEmpty(value);
            }

            double number;
            if (this.doubleVal && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
            {
                return number == this.dval;
            }

            return string.Equals(this.sval, value, StringComparison.Ordinal);
        }
    }
}
