using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
	/// <summary>
	/// Pair of Item and accompanying metadata section
	/// </summary>
	[XmlRoot("response")]
	public class RowDetailsResponse : MetadataResponse
	{

		/// <summary>
		/// Gets or sets the report URL for the row details report.
		/// </summary>
		[XmlElement("output")]
		public RowDetailsOutput Output { get; set; }
	}
}
