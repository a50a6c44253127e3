using ElvaVio.Common;
using System.Xml.Serialization;
using System.ComponentModel;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Side properties to be included to the account model container.
    /// </summary>
    public sealed class AccountInclude
    {
        #region Xml elements, attributes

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
            // A null or empty name is left out of the XML, so the service never receives an empty
            // versionName attribute.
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
            // The constructor sets VersionId to Constants.InvalidId, so versionID is written only
            // after a caller assigns a real ID.
            return this.VersionId != Constants.InvalidId;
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

        /// <summary>
        /// Gets or sets a value indicating whether the formulas should be included.
        /// </summary>
        [XmlAttribute("formulas")]
        [DefaultValue(true)]
        public bool IncludeFormulas { get; set; }

        #endregion Xml elements, attributes

        /// <summary>
        /// VersionId starts as the invalid marker, which keeps versionID out of the request unless
        /// it is set. The bool properties are not given their DefaultValue here and start as false.
        /// </summary>
        public AccountInclude()
        {
            this.VersionId = Constants.InvalidId;
        }
    }
}
