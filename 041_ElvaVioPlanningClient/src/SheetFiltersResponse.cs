using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
	/// <summary>
	/// Pair of Item and accompanying metadata section
	/// </summary>
	[XmlRoot("response")]
	public class SheetFiltersResponse : MetadataResponse
	{

		/// <summary>
		/// Gets or sets the report URL for the given system with filters.
		/// </summary>
		[XmlElement("output")]
		public SheetFiltersOutput Output { get; set; }
	}
}
