using System;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
	/// <summary>
	/// Request for a show sheet filters URL
	/// Each descriptor must at least define InternalMethodName 
	/// and Response Type that parses the matching api response.
	/// </summary>
	[XmlRoot("call")]
	public class SheetFiltersRequest : XmlRequest<SheetFiltersResponse>
	{
        /// <summary>
        /// Gets or sets the query specification
        /// </summary>
        [XmlElement("params")]
        public SheetFiltersParameters SheetFiltersParameters { get; set; }

		/// <summary>
		/// The parameterless constructor exists for XmlSerializer only.
		/// </summary>
		private SheetFiltersRequest()
		{
		}

		public SheetFiltersRequest(SheetFiltersParameters sheetFiltersParameters)
		{
			SheetFiltersParameters = sheetFiltersParameters;
		}

        /// <summary>
        /// This must match the server method name exactly. Note that it is singular "Filter",
        /// unlike the class name.
        /// </summary>
        protected override string InternalMethodName => "getSheetFilterUrl";
	}
}
