namespace ElvaVio.Planning.Client.Cancel
{
    using System.Xml.Serialization;

    /// <summary>
    /// Represents the response from the Cancel request.
    /// </summary>
    [XmlRoot("response")]
    public class CancelResponse : XmlResponse
    {
        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="Output"/> of the response.
        /// </summary>
        [XmlElement("output")]
        public Output Output { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents the output of the response.
    /// </summary>
    public class Output
    {
        /// <summary>
        /// Gets or sets the request status.
        /// </summary>
        [XmlElement("request")]
        public string Message { get; set; }
    }
}
