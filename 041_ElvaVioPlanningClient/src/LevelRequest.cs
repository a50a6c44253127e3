using ElvaVio.Common;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("call")]
    public class LevelRequest : XmlRequest<LevelResponse>
    {
        internal const string ApiName = "exportLevels";

        protected override string InternalMethodName
        {
            // Unlike AccountRequest, this class has no ShouldSerialize methods. A null Include or
            // Sheet is simply not written by XmlSerializer.
            get { return ApiName; }
        }

        /// <summary>
        /// Gets or sets a value indicating side properties that should
        /// be included to the level container
        /// </summary>
        [XmlElement("include")]
        public LevelInclude Include { get; set; }

        /// <summary>
        /// Gets or sets the sheet whose levels are exported.
        /// </summary>
        [XmlElement("sheet")]
        public LevelSheet Sheet { get; set; }
    }
}
