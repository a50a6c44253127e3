using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
	/// <summary>
	/// This class is used to support backward compatibility with older APIs. 
	/// </summary>
	public class SheetFiltersOutput
	{
		/// <summary>
		/// Gets or sets URI to the sheet filters report.
		/// </summary>
		[XmlElement("url")]
		public ElvaVio.Common.XmlUri Uri { get; set; }
	}
}
