namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;

    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Two-dimensional values read from or written to a worksheet range. A single value (what a
    /// one-cell range gives) is held as a 1-based one-by-one array, as the sheet gives larger ranges.
    /// </summary>
    public class ValuesArray : IValuesArray
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValuesArray"/> class.
        /// </summary>
        /// <param name="values">A two-dimensional array of values, or a single value.</param>
        public ValuesArray(object values)
        {
            if (values is Array array)
            {
                this.Values = array;
            }
            else
            {
                this.Values = Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
                this.Values.SetValue(values, 1, 1);
            }
        }

        /// <inheritdoc />
        public Array Values { get; }

        /// <inheritdoc />
        public object this[int row, int column] => this.Values.GetValue(row, column);
    }
}
