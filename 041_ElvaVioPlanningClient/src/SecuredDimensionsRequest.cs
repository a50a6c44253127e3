using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Request for Secured Dimension API
    /// </summary>
    [XmlRoot("call")]
    public class SecuredDimensionsRequest : XmlRequest<SecuredDimensionsResponse>
    {
        /// <summary>
        /// This value is returned as the method name the service is called with.
        /// </summary>
        internal const string ApiName = "exportSecuredDimensions";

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
        /// Gets or sets the securded dimension options.
        /// </summary>
        [XmlElement("options")]
        public SecuredDimensionOptions Options { get; set; }
    }
}
