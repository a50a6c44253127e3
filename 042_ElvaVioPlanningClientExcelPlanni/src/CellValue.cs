namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Globalization;
    using Newtonsoft.Json;

    /// <summary>
    /// The value of a grid cell: a number, a text, or none (a blank cell), and the formula when
    /// the cell holds one.
    /// </summary>
    public class CellValue
    {
        public CellValue()
        {
        }

        public CellValue(object value)
        {
            this.Value = value;
        }

        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("formula", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FormulaValue { get; set; }

        /// <summary>
        /// Gets whether the cell has no value.
        /// </summary>
        [JsonIgnore]
        public bool IsBlank => this.Value == null || (this.Value is string text && text.Length == 0);

        /// <summary>
        /// Gets the value as text; numbers are written in the invariant culture, a blank cell is
        /// the empty string.
        /// </summary>
        [JsonIgnore]
        public string StringValue => this.Value == null ? string.Empty : Convert.ToString(this.Value, CultureInfo.InvariantCulture);
    }
}
