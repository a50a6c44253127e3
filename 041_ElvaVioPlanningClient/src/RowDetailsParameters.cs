using System.ComponentModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
	/// <summary>
	/// Parameters for getting a row details URL for a given set of report coordinates
	/// shaped as 
	/// <params accountId="x" levelId="x"[splitId="x"] />
	/// </summary>
	public class RowDetailsParameters
	{
		/// <summary>
		/// Gets or sets the id of the account.
		/// </summary>
		[XmlAttribute("accountId")]
		public int AccountId { get; set; }

		/// <summary>
		/// Gets or sets the id of the split if is it is a dynamic account.
		/// </summary>
		[XmlAttribute("splitId")]
		[DefaultValue(0)]
		public int SplitId { get; set; }

		/// <summary>
		/// Gets or sets the id of the level.
		/// </summary>
		[XmlAttribute("levelId")]
		public int LevelId { get; set; }

		/// <summary>
		/// Gets or sets the id of version.
		/// </summary>
		[XmlAttribute("versionId")]
		public int VersionId { get; set; }
	}
}
