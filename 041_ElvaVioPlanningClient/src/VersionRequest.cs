using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents versions api request.
    /// </summary>
    [XmlRoot("call")]
    public class VersionRequest : XmlRequest<VersionResponse>
    {
        internal const string ApiName = "exportVersions";

        /// <summary>
        /// Gets or sets the target API name.
        /// </summary>
        protected override string InternalMethodName
        {
            get
            {
                return ApiName;
            }
        }

        /// <summary>
        /// Gets or sets the filter options for the versions api.
        /// </summary>
        [XmlElement("include")]
        public VersionInclude Include { get; set; }
    }
}
