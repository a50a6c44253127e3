// Stands in for the maker's planning service: one planning instance of the served model, with its
// versions, levels, accounts, dimensions, calendar, sheets and stored values.
namespace PlanningService
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A planning instance and the values stored in it.
    /// </summary>
    public sealed class ModelInstance
    {
        private readonly Dictionary<string, double> values = new Dictionary<string, double>();
        private readonly Dictionary<string, int> sheetSerials = new Dictionary<string, int>();
        private readonly object sync = new object();

        /// <summary>
        /// Gets the instance code.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Gets the model element, for the instance's attributes.
        /// </summary>
        public XElement Source { get; private set; }

        /// <summary>
        /// Gets the version tree (folders hold versions).
        /// </summary>
        public List<ModelNode> Versions { get; private set; }

        /// <summary>
        /// Gets the level tree.
        /// </summary>
        public List<ModelNode> Levels { get; private set; }

        /// <summary>
        /// Gets the account tree.
        /// </summary>
        public List<ModelNode> Accounts { get; private set; }

        /// <summary>
        /// Gets the dimensions.
        /// </summary>
        public List<ModelNode> Dimensions { get; private set; }

        /// <summary>
        /// Gets the value tree of each dimension, by dimension id.
        /// </summary>
        public Dictionary<string, List<ModelNode>> DimensionValues { get; } = new Dictionary<string, List<ModelNode>>();

        /// <summary>
        /// Gets the sheets.
        /// </summary>
        public List<ModelNode> Sheets { get; private set; }

        /// <summary>
        /// Gets the calendar.
        /// </summary>
        public ModelCalendar Calendar { get; private set; }

        /// <summary>
        /// Gets the account splits.
        /// </summary>
        public AccountSplits Splits { get; private set; }

        /// <summary>
        /// Gets the model version, raised by every change of stored values.
        /// </summary>
        public int ModelVersion { get; private set; } = 1;

        /// <summary>
        /// Reads an instance element of the model file.
        /// </summary>
        public static ModelInstance Read(XElement element)
        {
            var instance = new ModelInstance
            {
                Code = (string)element.Attribute("code"),
                Source = element,
                Versions = ModelNode.ReadTree(element.Element("versions"), "version"),
                Levels = ModelNode.ReadTree(element.Element("levels"), "level"),
                Accounts = ModelNode.ReadTree(element.Element("accounts"), "account"),
                Dimensions = ModelNode.ReadTree(element.Element("dimensions"), "dimension"),
                Sheets = ModelNode.ReadTree(element.Element("sheets"), "sheet"),
                Calendar = ModelCalendar.Read(element.Element("calendar")),
            };

            foreach (ModelNode dimension in instance.Dimensions)
            {
                instance.DimensionValues[dimension.Id] = ModelNode.ReadTree(dimension.Source, "value");
            }

            foreach (XElement value in element.Element("data")?.Elements("value") ?? Enumerable.Empty<XElement>())
            {
                ModelPeriod period = instance.Calendar.Find((string)value.Attribute("period"));
                if (period != null && period.IsMonth)
                {
                    // A value with a region is that region's part (CubeValues): the parts add up.
                    string key = Key((string)value.Attribute("version"), (string)value.Attribute("level"), (string)value.Attribute("account"), period);
                    instance.values.TryGetValue(key, out double parts);
                    instance.values[key] = parts + double.Parse((string)value.Attribute("amount"), CultureInfo.InvariantCulture);
                }
            }

            instance.Splits = AccountSplits.Read(instance, element.Element("splits"));
            return instance;
        }

        /// <summary>
        /// Gets an attribute of the instance element, or the fallback when it is missing.
        /// </summary>
        public string Get(string attribute, string fallback = null)
        {
            return (string)this.Source.Attribute(attribute) ?? fallback;
        }

        /// <summary>
        /// Finds a version (not a folder) by id.
        /// </summary>
        public ModelNode FindVersion(string id)
        {
            ModelNode version = ModelNode.Find(this.Versions, id);
            return version?.Get("type") == "VERSION_FOLDER" ? null : version;
        }

        /// <summary>
        /// Gets the months a version covers: from its start year to its end year.
        /// </summary>
        public List<ModelPeriod> VersionMonths(ModelNode version)
        {
            ModelPeriod start = this.Calendar.Find(version.Get("start")) ?? this.Calendar.Years.FirstOrDefault();
            ModelPeriod end = this.Calendar.Find(version.Get("end")) ?? this.Calendar.Years.LastOrDefault();
            if (start == null || end == null)
            {
                return new List<ModelPeriod>();
            }

            int first = start.Months.First().Timeslot;
            int last = end.Months.Last().Timeslot;
            return this.Calendar.Months.Where(m => m.Timeslot >= first && m.Timeslot <= last).ToList();
        }

        /// <summary>
        /// Sums the stored values of the leaf accounts under <paramref name="account"/> over the
        /// levels and the months of <paramref name="period"/>. Null when nothing is stored there.
        /// The <paramref name="edits"/> (by <see cref="Key"/>; null clears a value) count instead of the stored values.
        /// </summary>
        public double? Sum(string versionId, IEnumerable<ModelNode> levels, ModelNode account, ModelPeriod period, IDictionary<string, double?> edits = null)
        {
            IEnumerable<ModelPeriod> months = period.Months;
            double total = 0;
            bool any = false;
            lock (this.sync)
            {
                foreach (ModelNode level in levels)
                {
                    foreach (ModelNode leaf in account.SelfAndDescendants().Where(a => a.IsLeaf))
                    {
                        foreach (ModelPeriod month in months)
                        {
                            string key = Key(versionId, level.Id, leaf.Id, month);
                            double? value = edits != null && edits.TryGetValue(key, out double? edit) ? edit : this.values.TryGetValue(key, out double stored) ? stored : (double?)null;
                            if (value.HasValue)
                            {
                                total += value.Value;
                                any = true;
                            }
                        }
                    }
                }
            }

            return any ? total : (double?)null;
        }

        /// <summary>
        /// Stores a value of a leaf account, level and month; a null value clears it.
        /// </summary>
        public void Store(string versionId, string levelId, string accountId, ModelPeriod month, double? value)
        {
            lock (this.sync)
            {
                string key = Key(versionId, levelId, accountId, month);
                if (value.HasValue)
                {
                    this.values[key] = value.Value;
                }
                else
                {
                    this.values.Remove(key);
                }

                this.ModelVersion++;
            }
        }

        /// <summary>
        /// Gets the serial of a sheet's grid, raised by every change made through the sheet.
        /// </summary>
        public int SheetSerial(string sheetId)
        {
            lock (this.sync)
            {
                return this.sheetSerials.TryGetValue(sheetId, out int serial) ? serial : 1;
            }
        }

        /// <summary>
        /// Raises the serial of a sheet's grid.
        /// </summary>
        public void RaiseSheetSerial(string sheetId)
        {
            lock (this.sync)
            {
                this.sheetSerials[sheetId] = this.SheetSerial(sheetId) + 1;
            }
        }

        /// <summary>
        /// Gets the key of a value of a leaf account, level and month.
        /// </summary>
        public static string Key(string versionId, string levelId, string accountId, ModelPeriod month)
        {
            return versionId + "|" + levelId + "|" + accountId + "|" + month.Id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
