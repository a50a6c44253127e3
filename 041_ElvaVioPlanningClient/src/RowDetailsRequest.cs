using System;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
	/// <summary>
	/// Request for a row details URL
	/// Each descriptor must at least define InternalMethodName 
	/// and Response Type that parses the matching api response.
	/// </summary>
	[XmlRoot("call")]
	public class RowDetailsRequest : XmlRequest<RowDetailsResponse>
	{
		/// <summary>
		/// The parameterless constructor exists for XmlSerializer, which needs one to create the
		/// type. Callers use the public constructor.
		/// </summary>
		private RowDetailsRequest()
		{
		}

		public RowDetailsRequest(RowDetailsParameters rowDetailsParameters)
		{
			RowDetailsParameters = rowDetailsParameters;
		}

		/// <summary>
		/// This name selects the server operation. It must match the API exactly.
		/// </summary>
		protected override string InternalMethodName => "getRowDetailsUrl";

		/// <summary>
		/// Gets or sets the query specification
		/// </summary>
		[XmlElement("params")]
		public RowDetailsParameters RowDetailsParameters { get; set; }
	}
}
