// Stands in for the maker's planning service: the values of the served model by Region, which the
// cube sheet shows. A value of model.xml that carries a region is that region's part of the value
// of its version, level, account and month; the parts add up to it, with what no region carries.
namespace PlanningService
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;

    /// <summary>
    /// The region parts of each instance's values.
    /// </summary>
    public static class CubeValues
    {
        private static readonly ConditionalWeakTable<ModelInstance, Dictionary<string, double>> Parts = new ConditionalWeakTable<ModelInstance, Dictionary<string, double>>();

        /// <summary>
        /// Gets the key of a region's part of a value of a leaf account, level and month.
        /// </summary>
        public static string Key(string versionId, string levelId, string accountId, ModelPeriod month, string regionId)
        {
            return ModelInstance.Key(versionId, levelId, accountId, month) + "|" + regionId;
        }

        /// <summary>
        /// Sums the parts of the regions in the levels, leaf accounts and months; null when none is
        /// stored. The <paramref name="edits"/> (by <see cref="Key"/>; null clears a part) count
        /// instead of the stored parts.
        /// </summary>
        public static double? Sum(ModelInstance instance, string versionId, IEnumerable<ModelNode> levels, IEnumerable<ModelNode> accounts, IEnumerable<ModelPeriod> months, IEnumerable<ModelNode> regions, IDictionary<string, double?> edits)
        {
            Dictionary<string, double> parts = Of(instance);
            IEnumerable<string> keys = from level in levels
                                       from account in accounts
                                       from month in months
                                       from region in regions
                                       select Key(versionId, level.Id, account.Id, month, region.Id);
            lock (parts)
            {
                List<double> values = keys.Select(k => edits.TryGetValue(k, out double? edit) ? edit : parts.TryGetValue(k, out double part) ? part : (double?)null)
                    .Where(v => v.HasValue).Select(v => v.Value).ToList();
                return values.Count == 0 ? (double?)null : values.Sum();
            }
        }

        /// <summary>
        /// Stores a region's part of a value of a leaf account, level and month (a null value
        /// clears it), and changes the stored value by as much.
        /// </summary>
        public static void Store(ModelInstance instance, string versionId, ModelNode level, ModelNode account, ModelPeriod month, string regionId, double? value)
        {
            Dictionary<string, double> parts = Of(instance);
            lock (parts)
            {
                string key = Key(versionId, level.Id, account.Id, month, regionId);
                double rest = (instance.Sum(versionId, new[] { level }, account, month) ?? 0) - (parts.TryGetValue(key, out double part) ? part : 0);
                if (value.HasValue)
                {
                    parts[key] = value.Value;
                }
                else
                {
                    parts.Remove(key);
                }

                instance.Store(versionId, level.Id, account.Id, month, value.HasValue || rest != 0 ? rest + (value ?? 0) : (double?)null);
            }
        }

        private static Dictionary<string, double> Of(ModelInstance instance)
        {
            return Parts.GetValue(instance, i => (i.Source.Element("data")?.Elements("value") ?? Enumerable.Empty<XElement>())
                .Where(v => v.Attribute("region") != null && i.Calendar.Find((string)v.Attribute("period"))?.IsMonth == true)
                .ToDictionary(
                    v => Key((string)v.Attribute("version"), (string)v.Attribute("level"), (string)v.Attribute("account"), i.Calendar.Find((string)v.Attribute("period")), (string)v.Attribute("region")),
                    v => double.Parse((string)v.Attribute("amount"), CultureInfo.InvariantCulture)));
        }
    }
}
