using System.Globalization;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// A level an element can be expanded (or viewed) to: a number of generations below it, or
    /// down to its leaves.
    /// </summary>
    public class ExpandLevel
    {
        public ExpandLevel(int level, HierarchyType hierarchyType)
        {
            this.Level = level;
            this.HierarchyType = hierarchyType;
        }

        /// <summary>Gets the number of generations below the element.</summary>
        public int Level { get; }

        /// <summary>Gets the kind of expansion the level stands for.</summary>
        public HierarchyType HierarchyType { get; }

        /// <summary>Gets the text shown for the level.</summary>
        public string Name => this.HierarchyType == HierarchyType.ExpandToLeafLevel
                                  ? Resources.ExpandToLeafName
                                  : this.Level.ToString(CultureInfo.CurrentCulture);

        /// <inheritdoc />
        public override string ToString() => this.Name;
    }
}
