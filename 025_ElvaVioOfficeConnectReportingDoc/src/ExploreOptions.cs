/*
 * Holds two explore flags that both default to true, and serializes them as attributes on the
 * current XML element. It also makes deep copies of them.
 */
using ElvaVio.Common;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	public class ExploreOptions : IXmlSerializable, IDeepCloneable<ExploreOptions>
	{
		private const string RefreshOnExpandAttributeName = "refreshOnExpand";

		private const string UpdateExpandedElementsOnRefreshAttributeName = "updateExpandedElementsOnRefresh";

		public bool RefreshOnExpand
		{
			get;
			set;
		} = true;


		public bool UpdateExpandedElementsOnRefresh
		{
			get;
			set;
		} = true;


		public ExploreOptions DeepClone()
		{
			return new ExploreOptions
			{
				RefreshOnExpand = RefreshOnExpand,
				UpdateExpandedElementsOnRefresh = UpdateExpandedElementsOnRefresh
			};
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads only the attributes of the current element and leaves the reader where it is; a
		/// missing attribute gives true, matching the property defaults.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			RefreshOnExpand = reader.GetAttributeValue("refreshOnExpand", defaultValue: true);
			UpdateExpandedElementsOnRefresh = reader.GetAttributeValue("updateExpandedElementsOnRefresh", defaultValue: true);
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			// Both values are written as XML booleans ("true" or "false") on the element that is
			// already open.
			writer.WriteAttributeString("refreshOnExpand", XmlConvert.ToString(RefreshOnExpand));
			writer.WriteAttributeString("updateExpandedElementsOnRefresh", XmlConvert.ToString(UpdateExpandedElementsOnRefresh));
		}
	}
}
