using System.Diagnostics;
using System.Globalization;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// A cell in the report request grid.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay,nq}")]
public sealed class Cell
{
    /// <summary>
    /// Gets or sets a value indicating whether the cell is blank.
    /// </summary>
    [XmlAttribute("blank")]
    public YesNo Blank { get; set; }

    /// <summary>
    /// Gets or sets the column.
    /// </summary>
    [XmlAttribute("col")]
    public int Column { get; set; }

    /// <summary>
    /// Gets or sets the numeric value.
    /// </summary>
    [XmlAttribute("value")]
    public decimal Value { get; set; }

    /// <summary>
    /// Gets or sets the rollup value for a text-only element.
    /// </summary>
    [XmlAttribute("text-rollup")]
    public string? TextRollup { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this cell is invalid.
    /// </summary>
    [XmlAttribute("invalid")]
    public YesNo Invalid { get; set; }

    /// <summary>
    /// Gets or sets the note.
    /// </summary>
    [XmlElement("note")]
    public string? Note { get; set; }

    /// <summary>
    /// Initializes a new instance of the Cell class.
    /// </summary>
    public Cell()
    {
        // Intentionally left blank.
    }

    /// <summary>
    /// Initializes a new instance of the Cell class.
    /// </summary>
    /// <param name="column">
    /// The column ID.
    /// </param>
    /// <param name="value">
    /// The cell value.
    /// </param>
    public Cell(int column, decimal value)
    {
        this.Column = column;
        this.Value = value;
    }

    /// <summary>
    /// Method required by XmlSerializer implementation to know when to
    /// serialize the Blank property.
    /// </summary>
    /// <returns>
    /// true if Blank is set, otherwise false.
    /// </returns>
    public bool ShouldSerializeBlank()
    {
        // Leaves the blank attribute out unless it has been set to Yes or No.
        return this.Blank != YesNo.None;
    }

    /// <summary>
    /// Method required by XmlSerializer implementation to know when to
    /// serialize the Invalid property.
    /// </summary>
    /// <returns>
    /// true if Invalid is set, otherwise false.
    /// </returns>
    public bool ShouldSerializeInvalid()
    {
        // Leaves the invalid attribute out unless it has been set to Yes or No.
        return this.Invalid != YesNo.None;
    }

    /// <summary>
    /// Invariant culture keeps decimal values in the same format whatever the machine's locale.
    /// </summary>
    private string DebuggerDisplay =>
        string.Format(
            CultureInfo.InvariantCulture,
            "Column: {0}, Value: {1}, Invalid: {2}, Blank: {3}",
            this.Column,
            this.Value,
            this.Invalid == YesNo.No,
            this.Blank == YesNo.Yes);
}
