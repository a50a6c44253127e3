using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
	/// <summary>
	/// This class is used to support backward compatibility with older APIs. 
	/// </summary>
	public class RowDetailsOutput
	{
		/// <summary>
		/// Gets or sets URI to the row details report.
		/// </summary>
		[XmlElement("url")]
		public ElvaVio.Common.XmlUri Uri { get; set; }
	}
}
