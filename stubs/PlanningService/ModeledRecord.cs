// Stands in for the maker's planning service: one record (row) of a modeled sheet, with its
// dimension values and monthly amounts, as model.xml holds it under its sheet.
namespace PlanningService
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A record of a modeled sheet for one version and level. A record with records below it
    /// (split rows) shows its own amounts plus theirs.
    /// </summary>
    public sealed class ModeledRecord
    {
        /// <summary>
        /// Gets or sets the id; negative while the record is not submitted.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the record this one splits, or 0.
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// Gets or sets the version id.
        /// </summary>
        public string VersionId { get; set; }

        /// <summary>
        /// Gets or sets the level id.
        /// </summary>
        public string LevelId { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets the value id of each of the sheet's dimensions, by dimension id.
        /// </summary>
        public Dictionary<string, string> Dimensions { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets the amounts, by month id.
        /// </summary>
        public Dictionary<int, double> Amounts { get; private set; } = new Dictionary<int, double>();

        /// <summary>
        /// Gets the row id the sheet gives the record ("S" and its id, e.g. "S12" or "S-1").
        /// </summary>
        public string RowId => "S" + this.Id.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads the records of a modeled sheet from its model element.
        /// </summary>
        public static List<ModeledRecord> Read(ModelInstance instance, ModelNode sheet)
        {
            return sheet.Source.Elements("record").Select(e =>
            {
                var record = new ModeledRecord
                {
                    Id = (int)e.Attribute("id"),
                    ParentId = (int?)e.Attribute("parent") ?? 0,
                    VersionId = (string)e.Attribute("version"),
                    LevelId = (string)e.Attribute("level"),
                    Label = (string)e.Attribute("label") ?? string.Empty,
                };
                foreach (XAttribute dimension in e.Attributes().Where(a => a.Name.LocalName.StartsWith(ModeledSheet.DimensionPrefix, System.StringComparison.Ordinal)))
                {
                    record.Dimensions[dimension.Name.LocalName.Substring(ModeledSheet.DimensionPrefix.Length)] = dimension.Value;
                }

                foreach (XElement amount in e.Elements("amount"))
                {
                    record.Amounts[instance.Calendar.Find((string)amount.Attribute("period")).Id] = (double)amount.Attribute("value");
                }

                return record;
            }).ToList();
        }

        /// <summary>
        /// Gets a copy of the record, for a user's unsaved changes.
        /// </summary>
        public ModeledRecord Clone()
        {
            var copy = (ModeledRecord)this.MemberwiseClone();
            copy.Dimensions = new Dictionary<string, string>(this.Dimensions);
            copy.Amounts = new Dictionary<int, double>(this.Amounts);
            return copy;
        }
    }
}
