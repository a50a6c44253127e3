using ElvaVio.Common;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Side properties to be included to the level model container.
    /// </summary>
    public sealed class LevelInclude
    {
        #region Xml elements, attributes

        /// <summary>
        /// A nullable backing field records whether the value was ever set, so an explicit false
        /// can still be sent while an unset value is left out.
        /// </summary>
        private bool? inaccessibleValues;

        /// <summary>
        /// Gets or sets a value indicating whether accessible level values should be included.
        /// </summary>
        /// <value>
        /// <c>true</c> if include elements; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("inaccessibleValues")]
        public bool InaccessibleValues
        {
            get
            {
                // An unset value reads as false, but it is not serialized.
                return this.inaccessibleValues ?? false;
            }

            set
            {
                this.inaccessibleValues = value;
            }
        }

        /// <summary>
        /// Returns true after any assignment, including false, because only null means unset.
        /// </summary>
        public bool ShouldSerializeInaccessibleValues()
        {
            return this.inaccessibleValues != null;
        }

        /// <summary>
        /// Same unset-tracking pattern as inaccessibleValues.
        /// </summary>
        private bool? uncategorized;

        /// <summary>
        /// Gets or sets a value indicating whether uncategorized level values should be included.
        /// </summary>
        /// <value>
        /// <c>true</c> if include elements; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("uncategorized")]
        public bool Uncategorized
        {
            get
            {
                return this.uncategorized ?? false;
            }

            set
            {
                this.uncategorized = value;
            }
        }

        public bool ShouldSerializeUncategorized()
        {
            return this.uncategorized != null;
        }

        /// <summary>
        /// Gets or sets the name of the instance's version.
        /// </summary>
        /// <value>
        /// The name of the version.
        /// </value>
        [XmlAttribute("versionName")]
        public string VersionName { get; set; }

        /// <summary>
        /// Determines whether this instance has a valid version name.
        /// </summary>
        public bool ShouldSerializeVersionName()
        {
            return !string.IsNullOrEmpty(this.VersionName);
        }

        /// <summary>
        /// Gets or sets the instance's version ID.
        /// </summary>
        /// <value>
        /// The ID of the version.
        /// </value>
        [XmlAttribute("versionID")]
        public string VersionId { get; set; }

        /// <summary>
        /// Determines whether this instance has a valid version ID.
        /// </summary>
        public bool ShouldSerializeVersionId()
        {
            // VersionId starts as the invalid marker, so versionID appears only after a real value
            // is assigned.
            return this.VersionId != Constants.InvalidId;
        }

        /// <summary>
        /// Gets or sets a value indicating whether running an internal call for display name.
        /// </summary>
        [XmlAttribute("isInternalCallForDisplayName")]
        public bool IsInternalCallForDisplayName { get; set; }

        /// <summary>
        /// Determines whether the internal call for display name flag should be serialized in call request
        /// </summary>
        public bool ShouldSerializeIsInternalCallForDisplayName()
        {
            // Only true is written. False is left out entirely.
            return this.IsInternalCallForDisplayName;
        }

        /// <summary>
        /// Gets or sets a value indicating whether attributes should be included.
        /// </summary>
        /// <value>
        /// <c>true</c> if include elements; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("attributes")]
        [DefaultValue(true)]
        public bool IncludeAttributes { get; set; }

        #endregion Xml elements, attributes

        /// <summary>
        /// IncludeAttributes starts at its DefaultValue(true), so attributes is written only when a
        /// caller sets it to false.
        /// </summary>
        public LevelInclude()
        {
            this.VersionId = Constants.InvalidId;
            this.IncludeAttributes = true;
        }
    }
}
