// Stands in for the maker's planning service: the account splits of a planning instance (rows under
// an account at a version and level, each with its name and its values per month) and the splits
// each user added or deleted on a sheet since its last load or commit.
namespace PlanningService
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The account splits of an instance. A split is a row "S&lt;id&gt;" under its account; its values
    /// are stored under its row id (<see cref="ModelInstance.Key"/>), and the account's values at that
    /// version and level are the sums of its splits, stored whenever the splits change. Splits not yet
    /// committed get the ids S-1, S-2, ... of the user's unsaved changes.
    /// </summary>
    public sealed class AccountSplits
    {
        private const string RowPrefix = "S";

        private readonly ModelInstance instance;
        private readonly List<XElement> splits;
        private readonly Dictionary<string, Unsaved> unsaved = new Dictionary<string, Unsaved>();
        private readonly object sync = new object();
        private int lastId;

        private AccountSplits(ModelInstance instance, IEnumerable<XElement> splits)
        {
            this.instance = instance;
            this.splits = splits.ToList();
            this.lastId = this.splits.Select(s => int.Parse(((string)s.Attribute("id")).Substring(RowPrefix.Length), CultureInfo.InvariantCulture)).DefaultIfEmpty().Max();
        }

        /// <summary>
        /// Reads the splits of an instance (its splits element: split elements with id "S&lt;id&gt;",
        /// name, version, level and account, holding their values by period), stores their values
        /// and each split account's sums.
        /// </summary>
        public static AccountSplits Read(ModelInstance instance, XElement container)
        {
            var read = new AccountSplits(instance, container?.Elements("split") ?? Enumerable.Empty<XElement>());
            foreach (XElement split in read.splits)
            {
                foreach (XElement value in split.Elements("value"))
                {
                    instance.Store((string)split.Attribute("version"), (string)split.Attribute("level"), (string)split.Attribute("id"), instance.Calendar.Find((string)value.Attribute("period")), double.Parse((string)value.Attribute("amount"), CultureInfo.InvariantCulture));
                }

                read.StoreSums((string)split.Attribute("version"), (string)split.Attribute("level"), (string)split.Attribute("account"));
            }

            return read;
        }

        /// <summary>
        /// Gets whether a row is a split.
        /// </summary>
        public static bool IsSplit(ModelNode row) => row?.Source.Name == "split";

        /// <summary>
        /// Sums the values of splits in a month, the <paramref name="edits"/> counting instead of the
        /// stored values. Null when none has a value.
        /// </summary>
        public static double? Sum(ModelInstance instance, string versionId, ModelNode level, IEnumerable<ModelNode> splits, ModelPeriod month, IDictionary<string, double?> edits)
        {
            return splits.Select(s => instance.Sum(versionId, new[] { level }, s, month, edits)).Where(v => v.HasValue).Aggregate((double?)null, (total, v) => (total ?? 0) + v);
        }

        /// <summary>
        /// Gets the split rows a user sees on a grid (each with its account as parent): those committed
        /// at the grid's version and level on its accounts, less those the user deleted, then those
        /// the user added since the last load or commit of <paramref name="unsavedKey"/>.
        /// </summary>
        public List<ModelNode> Rows(string unsavedKey, SheetGrid grid)
        {
            lock (this.sync)
            {
                Unsaved changes = this.Changes(unsavedKey);
                return this.splits.Where(s => !changes.Deleted.Contains((string)s.Attribute("id")))
                    .Concat(changes.Added)
                    .Where(s => (string)s.Attribute("version") == grid.Version.Id && (string)s.Attribute("level") == grid.Level.Id)
                    .Select(s => Row(s, grid.FindRow((string)s.Attribute("account"))))
                    .Where(r => r.Parent != null)
                    .ToList();
            }
        }

        /// <summary>
        /// Adds a split of an account to the user's unsaved changes, with the next id S-1, S-2, ...
        /// </summary>
        public ModelNode Add(string unsavedKey, SheetGrid grid, ModelNode account, string name)
        {
            lock (this.sync)
            {
                Unsaved changes = this.Changes(unsavedKey);
                var split = Element(RowPrefix + (-++changes.Count).ToString(CultureInfo.InvariantCulture), name, grid.Version.Id, grid.Level.Id, account.Id);
                changes.Added.Add(split);
                return Row(split, account);
            }
        }

        /// <summary>
        /// Deletes a split in the user's unsaved changes: one added since is dropped, a committed one
        /// is left out until the commit deletes it or a load shows it again.
        /// </summary>
        public void Delete(string unsavedKey, ModelNode split)
        {
            lock (this.sync)
            {
                Unsaved changes = this.Changes(unsavedKey);
                if (changes.Added.RemoveAll(s => (string)s.Attribute("id") == split.Id) == 0)
                {
                    changes.Deleted.Add(split.Id);
                }
            }
        }

        /// <summary>
        /// Drops the user's unsaved split changes (a load or a commit).
        /// </summary>
        public void Drop(string unsavedKey)
        {
            lock (this.sync)
            {
                this.unsaved.Remove(unsavedKey);
            }
        }

        /// <summary>
        /// Gets the row id a committed split of an account gets from a commit row's acct-split-id: a
        /// new id for a negative (uncommitted) one, its own for a committed one; null when the account
        /// has no such split at the version and level.
        /// </summary>
        public string CommitRowId(string versionId, string levelId, string accountId, string splitId)
        {
            lock (this.sync)
            {
                if (splitId.StartsWith("-", System.StringComparison.Ordinal))
                {
                    return RowPrefix + (++this.lastId).ToString(CultureInfo.InvariantCulture);
                }

                return this.splits.Any(s => (string)s.Attribute("id") == RowPrefix + splitId && (string)s.Attribute("version") == versionId
                    && (string)s.Attribute("level") == levelId && (string)s.Attribute("account") == accountId) ? RowPrefix + splitId : null;
            }
        }

        /// <summary>
        /// Commits a split row: creates the split, renames it (a label is given) or deletes it with its values.
        /// </summary>
        public void Commit(string versionId, string levelId, string accountId, string rowId, string label, bool delete)
        {
            lock (this.sync)
            {
                XElement split = this.splits.FirstOrDefault(s => (string)s.Attribute("id") == rowId);
                if (delete)
                {
                    this.splits.Remove(split);
                    foreach (ModelPeriod month in this.instance.VersionMonths(this.instance.FindVersion(versionId)))
                    {
                        this.instance.Store(versionId, levelId, rowId, month, null);
                    }
                }
                else if (split == null)
                {
                    this.splits.Add(Element(rowId, label, versionId, levelId, accountId));
                }
                else if (!string.IsNullOrEmpty(label))
                {
                    split.SetAttributeValue("name", label);
                }
            }
        }

        /// <summary>
        /// Stores the sums of an account's splits at a version and level as its values; an account
        /// left without splits keeps the values it has.
        /// </summary>
        public void StoreSums(string versionId, string levelId, string accountId)
        {
            ModelNode level = ModelNode.Find(this.instance.Levels, levelId);
            ModelNode account = ModelNode.Find(this.instance.Accounts, accountId);
            List<ModelNode> rows;
            lock (this.sync)
            {
                rows = this.splits.Where(s => (string)s.Attribute("version") == versionId && (string)s.Attribute("level") == levelId && (string)s.Attribute("account") == accountId)
                    .Select(s => Row(s, account)).ToList();
            }

            foreach (ModelPeriod month in rows.Count == 0 ? new List<ModelPeriod>() : this.instance.VersionMonths(this.instance.FindVersion(versionId)))
            {
                this.instance.Store(versionId, levelId, accountId, month, Sum(this.instance, versionId, level, rows, month, null));
            }
        }

        private static XElement Element(string id, string name, string versionId, string levelId, string accountId)
        {
            return new XElement(
                "split",
                new XAttribute("id", id),
                new XAttribute("name", name ?? string.Empty),
                new XAttribute("version", versionId),
                new XAttribute("level", levelId),
                new XAttribute("account", accountId));
        }

        private static ModelNode Row(XElement split, ModelNode account)
        {
            return ModelNode.ReadTree(new XElement("splits", split), "split", account).Single();
        }

        private Unsaved Changes(string unsavedKey)
        {
            if (!this.unsaved.TryGetValue(unsavedKey, out Unsaved changes))
            {
                this.unsaved[unsavedKey] = changes = new Unsaved();
            }

            return changes;
        }

        /// <summary>
        /// A user's split changes on a sheet, version and level since its last load or commit.
        /// </summary>
        private sealed class Unsaved
        {
            public List<XElement> Added { get; } = new List<XElement>();

            public HashSet<string> Deleted { get; } = new HashSet<string>();

            public int Count { get; set; }
        }
    }
}
