using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// A node in the level (organization) tree: child levels nest as repeated "level" elements.
    /// The DefaultValue attributes drop empty strings and false flags from the output.
    /// </summary>
    public class Level : IEntity
    {
        [XmlElement("level")]
        public Collection<Level> Levels { get; } = new Collection<Level>();

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("displayName")]
        [DefaultValue("")]
        public string DisplayName { get; set; }

        [XmlAttribute("code")]
        [DefaultValue("")]
        public string Code { get; set; }

        public string UniqueName => Name;

        [XmlAttribute("shortName")]
        [DefaultValue("")]
        public string ShortName { get; set; }

        [XmlAttribute("description")]
        [DefaultValue("")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the code of the level's currency.
        /// </summary>
        [XmlAttribute("currency")]
        [DefaultValue("")]
        public string Currency { get; set; }

        [XmlIgnore]
        public bool IsUncategorized { get; set; }

        /// <summary>
        /// Carried as an integer: written as 0 or 1; any non-zero value read in counts as true.
        /// </summary>
        [XmlAttribute("isUncategorized")]
        [DefaultValue(0)]
        public int IsUncategorizedValue
        {
            get => Convert.ToInt32(IsUncategorized);
            set => IsUncategorized = Convert.ToBoolean(value);
        }

        /// <summary>
        /// Gets or sets whether the level has an elimination level below it.
        /// </summary>
        [XmlAttribute("hasElimination")]
        [DefaultValue(false)]
        public bool HasElimination { get; set; }

        [XmlAttribute("isDefault")]
        [DefaultValue(false)]
        public bool IsDefault { get; set; }

        [XmlAttribute("isTopLevelHierarchy")]
        [DefaultValue(false)]
        public bool IsTopLevelHierarchy { get; set; }

        /// <summary>
        /// Gets or sets whether the level has levels below it.
        /// </summary>
        [XmlAttribute("hasChildren")]
        [DefaultValue(false)]
        public bool HasChildren { get; set; }

        /// <summary>
        /// Gets or sets the workflow status of the level's plan.
        /// </summary>
        [XmlAttribute("workflowStatus")]
        [DefaultValue(WorkflowStatus.None)]
        public WorkflowStatus WorkflowStatus { get; set; }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                return $"Level {Name}";
            }

            return base.ToString();
        }
    }
}
