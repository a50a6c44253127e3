using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
	/// <summary>
	/// Parameters for getting a sheet filters URL for a given set of report coordinates
	/// shaped as 
	/// <params sheetId="x" versionId="x" />
	/// </summary>
	public class SheetFiltersParameters
	{
		/// <summary>
		/// Gets or sets the id of the sheet.
		/// </summary>
		[XmlAttribute("sheetId")]
		public int SheetId { get; set; }

		/// <summary>
		/// Gets or sets the id of version.
		/// </summary>
		[XmlAttribute("versionId")]
		public int VersionId { get; set; }
	}
}
