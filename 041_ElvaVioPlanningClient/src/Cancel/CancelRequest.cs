namespace ElvaVio.Planning.Client.Cancel
{
    using System.Xml.Serialization;
    
    /// <summary>
    /// Cancels a request.
    /// </summary>
    [XmlRoot("call")]
    public class CancelRequest : XmlRequest<CancelResponse> 
    {
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CancelRequest" /> class.
        /// </summary>
        public CancelRequest() 
        { 
        }
        #endregion

        #region Properties

        /// <summary>
        /// Represents an API method and is used to construct a URI.
        /// </summary>
        protected override string InternalMethodName
        {
            get
            {
                // This method name is used to build the request URI, so changing it changes the
                // endpoint that is called.
                return "cancel";
            }
        }

        /// <summary>
        /// Gets or sets the request ID.
        /// </summary>
        [XmlElement("request")]
        public RequestId RequestId { get; set; }

        #endregion
    }
}
