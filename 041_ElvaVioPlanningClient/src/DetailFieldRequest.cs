using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Request to get a report's detail fields by view only mode.
    /// Users may not have permission to view sheet in edit mode.
    /// </summary>
    /// <remarks>
    /// This class is not used for the purpose of transport layer.
    /// </remarks>
    [XmlRoot("call")]
    public class DetailFieldRequest : XmlRequest<ExportDetailFieldsResponse>
    {
        /// <summary>
        /// Internal so other code in this assembly can refer to the same operation name without
        /// repeating the literal.
        /// </summary>
        internal const string ApiName = "exportDetailFields";

        /// <summary>
        /// Gets a value for the method name
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
        }
    }
}
