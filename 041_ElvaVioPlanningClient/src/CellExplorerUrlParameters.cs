using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines the parameters for getting a cell explorer url.
    /// </summary>
    /// <remarks>
    /// At the moment, the only parameters not supported are the start and end times.
    /// </remarks>
    public sealed class CellExplorerUrlParameters
    {
        /// <summary>
        /// Gets or sets the id of the account.
        /// </summary>
        [XmlAttribute("acctId")]
        public string AccountId { get; set; }

        /// <summary>
        /// Gets or sets the id of the level.
        /// </summary>
        [XmlAttribute("levelId")]
        public string LevelId { get; set; }

        /// <summary>
        /// Gets or sets the id of the version.
        /// </summary>
        [XmlAttribute("versionId")]
        public string VersionId { get; set; }

        /// <summary>
        /// Gets or sets the id of the time.
        /// </summary>
        [XmlAttribute("timeId")]
        public string TimeId { get; set; }

        /// <summary>
        /// Gets or sets the id of the currency.
        /// </summary>
        [XmlAttribute("currencyId")]
        public string CurrencyId { get; set; }

        /// <summary>
        /// Gets or sets whether to perform a rollup at the level.
        /// </summary>
        [XmlAttribute("levelRollup")]
        public YesNo IsLevelRollup { get; set; } = YesNo.Yes;
    }
}
